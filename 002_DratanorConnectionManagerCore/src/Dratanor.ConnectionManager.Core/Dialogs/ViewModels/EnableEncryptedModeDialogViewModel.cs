/*
 * Asks the user to confirm switching on encrypted mode and returns a yes-or-no answer. Ok finishes
 * with true, and Cancel or closing the window finishes with false. Help opens a URL from app
 * settings through the browser manager and leaves the dialog open.
 */
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Common.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EnableEncryptedModeDialogViewModel : DialogViewModelBase<DummyRequest, BoolDialogResponse>
    {
        private readonly IAppSettings appSettings;
        private readonly IBrowserManager browserManager;

        public EnableEncryptedModeDialogViewModel(IMvxNavigationService navigationService,
                                                  ILocalization localization,
                                                  IAppWaitStateManager appWaitStateManager,
                                                  IBrowserManager browserManager,
                                                  IAppSettings appSettings) 
            : base(navigationService, localization, appWaitStateManager)
        {
            this.browserManager = browserManager;
            this.appSettings = appSettings;

            OkCommand = new MvxCommand(OkAction);
            CancelCommand = new MvxCommand(CancelAction);
            HelpCommand = new MvxCommand(HelpAction);
        }

        public IMvxCommand OkCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand HelpCommand { get; private set; }

        /// <summary>
        /// Closing the window counts as declining, so the caller gets false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        private async void CancelAction()
        {
            await FinishDialog(new BoolDialogResponse(false));
        }

        private async void OkAction()
        {
            await FinishDialog(new BoolDialogResponse(true));
        }
        /// <summary>
        /// HelpAction does not finish the dialog, so the user can still answer afterwards.
        /// </summary>
        private void HelpAction()
        {
            browserManager.OpenUrl(appSettings.AboutLocalVaultUrl);
        }
    }
}
