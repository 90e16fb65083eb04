/*
 * Main-window view model that, on its first appearance, navigates to the master and detail child
 * view models and then starts the configuration manager in the background. It keeps a locked-mode
 * flag taken from app settings, which messenger messages later change: loading local storage
 * unlocks it, and a canceled sign-in locks it. Every close path goes through CloseWindowAsync or
 * the silent-exit handler, which raise CloseWindowInteraction or CancelCloseWindowInteraction for
 * the view to act on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
// using static Dratanor.ConnectionManager.Core.Managers.AsyncHelper; (no part holds this namespace/type)
using static MvvmCross.Navigation.MvxNavigationWithResultExtensions;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed class MainViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IConfigurationManager configurationManager;
        public readonly IMvxNavigationService navigationService;
        private IAppMenuSharedCommandManager sharedCommands;
        private readonly ISessionManager sessionManager;
        private readonly IAppSettings appSettings;
        private readonly IMvxMessenger messenger;
        private bool childModelsCreated;
        private bool isAppInLockedMode;
        /// <summary>
        /// The tokens are kept as fields because MvvmCross messenger subscriptions are weak by
        /// default and end once their token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken appExitInSilentModeMessageToken;
        private readonly MvxSubscriptionToken localStorageLoadedMessageToken;
        private readonly MvxSubscriptionToken signinCanceledMessageToken;

        public bool IsAppInLockedMode { get => isAppInLockedMode; set { isAppInLockedMode = value; RaisePropertyChanged(nameof(IsAppInLockedMode)); } }
        public IAppMenuSharedCommandManager SharedCommands { get => sharedCommands; set { sharedCommands = value; RaisePropertyChanged(nameof(SharedCommands)); } }
        public IMvxAsyncCommand AboutScreenCommand { get; private set; }
        public IMvxAsyncCommand<bool> CloseWindowCommand { get; private set; }

        public MvxInteraction<CloseWindowRequest> CloseWindowInteraction { get; private set; }
        public MvxInteraction<CloseWindowRequest> CancelCloseWindowInteraction { get; private set; }

        public MainViewModel(IMvxNavigationService navigationService, IConfigurationManager configurationManager, IAppMenuSharedCommandManager sharedCommands,
            ISessionManager sessionManager, IAppSettings appSettings, IMvxMessenger messenger)
        {
            this.messenger = messenger;
            this.appSettings = appSettings;
            SharedCommands = sharedCommands;
            this.sessionManager = sessionManager;
            this.navigationService = navigationService;
            this.configurationManager = configurationManager;
            AboutScreenCommand = new MvxAsyncCommand(ShowAboutScreenAsync);
            CloseWindowCommand = new MvxAsyncCommand<bool>(CloseWindowAsync);
            CloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();
            CancelCloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();

            // Handlers run on the main thread because they set a bound property and raise
            // interactions the view handles.
            localStorageLoadedMessageToken = messenger.SubscribeOnMainThread<LocalStorageLoadedMessage>(LocalStorageLoadedAction);
            signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
            appExitInSilentModeMessageToken = messenger.SubscribeOnMainThread<AppExitInSilentModeMessage>(AppExitInSilentModeAction);

            // This is only the starting state; the local-storage and sign-in messages can change
            // it later.
            IsAppInLockedMode = appSettings.IsAppInLockedMode; 
        }

        public override async void ViewAppearing()
        {
            // ViewAppearing can run more than once, so the flag makes the child navigation happen
            // only on the first call.
            if (!childModelsCreated)
            {
                // The awaits run in order, so the master view model is shown before the detail
                // view model.
                await navigationService.Navigate<MasterViewModel>();
                await navigationService.Navigate<DetailViewModel>();

                childModelsCreated = true;
            }
        }

        public override void ViewAppeared()
        {
            // The start runs on the thread pool and is not awaited, so ViewAppeared returns
            // without waiting for it.
            Task.Run(async () => await this.configurationManager.Start());
        }

        private async Task CloseWindowAsync(bool isMainWindow)
        {
            // With no active sessions there is no confirmation, and the window closes at once.
            if (this.sessionManager.CheckActiveSessionsRunning())
            {
                var isExternalAppRunning = this.sessionManager.CheckExternalApplicationsRunning();

                // The message key comes from two flags: an external app running with the main
                // window gives "close_all_and_exit_app_message", and neither gives
                // "close_connections_message".
                var result = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new ConfirmationRequest(isExternalAppRunning ? (isMainWindow ? "close_all_and_exit_app_message" : "close_all_message") : (isMainWindow ? "close_connections_and_exit_app_message" : "close_connections_message")));

                if ((bool)result)
                {
                    // Sessions are closed only when the main window is closing; for other windows
                    // a confirmation just lets the close go ahead.
                    if (isMainWindow)
                    {
                        await this.sessionManager.CloseAllSessions();
                    }
                }
                else
                {
                    // When the user declines, the view gets the cancel interaction, and the early
                    // return skips the close interaction.
                    CancelCloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = isMainWindow });
                    return;
                }
            }

            CloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = isMainWindow });
        }

        private async Task ShowAboutScreenAsync()
        {
            var response = await this.navigationService.Navigate<AboutDialogViewModel, string, BoolDialogResponse>("");
            // A null response counts as no, so the window only closes when the About dialog
            // explicitly returns true.
            if (response?.Response == true)
                await CloseWindowAsync(true);
        }

        /// <summary>
        /// Messenger exits skip the confirmation: all sessions are closed first, and then the main
        /// window is always closed.
        /// </summary>
        private async void AppExitInSilentModeAction(AppExitInSilentModeMessage obj)
        {
            await this.sessionManager.CloseAllSessions();

            CloseWindowInteraction.Raise(new CloseWindowRequest { IsMainWindow = true });
        }

        private void LocalStorageLoadedAction(LocalStorageLoadedMessage message) => IsAppInLockedMode = false;
        private void SigninCanceledAction(SigninCanceledMessage obj) => IsAppInLockedMode = true;
    }
}
