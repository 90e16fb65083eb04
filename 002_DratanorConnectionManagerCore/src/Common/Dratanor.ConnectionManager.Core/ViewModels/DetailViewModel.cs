/*
 * Hosts the detail area and forwards tab-level requests to the screenshot and secret group
 * managers, keyed by each tab's Tag and window ID. It navigates to the active sessions view on an
 * appearance while the app is in locked mode, after which later appearances skip that step. It
 * also navigates there whenever a sign-in canceled message arrives on the main thread.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed class DetailViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IMvxMessenger messenger;
        private readonly IAppSettings appSettings;
        private readonly ISecretGroupManager secretGroupManager;
        private readonly IMvxNavigationService navigationService;
        private readonly IScreenshotsClientsManager screenshotsManager;
        private readonly MvxSubscriptionToken signinCanceledMessageToken;
        /// <summary>
        /// Cleared only after the locked-mode navigation completes. If the app is not locked when
        /// the view appears, the flag stays true and the check repeats on every later appearance.
        /// </summary>
        private bool initialLoad = true;
        
        public DetailViewModel(IMvxNavigationService navigationService, IScreenshotsClientsManager screenshotsManager,
            ISecretGroupManager secretGroupManager, IMvxMessenger messenger, IAppSettings appSettings)
        {
            this.messenger = messenger;
            this.appSettings = appSettings;
            this.navigationService = navigationService;
            this.screenshotsManager = screenshotsManager;
            this.secretGroupManager = secretGroupManager;
            signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
        }

        /// <summary>
        /// The method is async void, so the caller does not wait for navigation and never sees its
        /// exceptions.
        /// </summary>
        public override async void ViewAppeared()
        {
            if (initialLoad && appSettings.IsAppInLockedMode)
            {
                await navigationService.Navigate<ActiveSessionsViewModel>();
                initialLoad = false;
            }
        }

        public void SelectTabInWindow(ITabViewModel tab)
        {
            // Routes screenshot capture for this window to the given tab, identified by its Tag.
            screenshotsManager.SetClient(tab.Tag, tab.WindowId);
        }

        public void EnableClientsForWindow(string windowId, bool vis)
        {
            screenshotsManager.EnableClientsForWindow(windowId, vis);
        }

        /// <summary>
        /// The manager takes the group ID first and the tab's Tag second, the reverse of this
        /// method's parameters.
        /// </summary>
        public void AddSessionToGroup(ITabViewModel tab, string groupId)
        {
            secretGroupManager.AddSessionToGroup(groupId, tab.Tag);
        }

        public void RemoveSessionFromGroup(ITabViewModel tab)
        {
            secretGroupManager.RemoveSessionFromGroup(tab.Tag);
        }

        /// <summary>
        /// Navigates on every cancellation, whatever the state of initialLoad or locked mode.
        /// </summary>
        private async void SigninCanceledAction(SigninCanceledMessage obj)
        {
            await navigationService.Navigate<ActiveSessionsViewModel>();
        }
    }
}
