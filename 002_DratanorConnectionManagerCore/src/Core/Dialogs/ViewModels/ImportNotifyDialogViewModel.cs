/*
 * Shows the outcome of an import. Prepare copies the success and failure counts and two paths from
 * the request into bindable properties. The dialog has one exit, which finishes it with a true
 * BoolDialogResponse.
 */
using System;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ImportNotifyDialogViewModel : DialogViewModelBase<ImportNotifyDialogRequest, BoolDialogResponse>
    {
        public ImportNotifyDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager) : base(navigationService,
            localization,
            appWaitStateManager)
        {
            // OkCommand has no CanExecute predicate, so it is always enabled.
            OkCommand = new MvxCommand(OkAction);
        }

        public int SuccessCount { get; set; }
        public int FailedCount { get; set; }
        public string PathToFailed { get; private set; }
        public string PathToDefaults { get; private set; }

        public IMvxCommand OkCommand { get; private set; }

        public override void Prepare(ImportNotifyDialogRequest request)
        {
            base.Prepare(request);

            PathToFailed = request.PathToFailed;
            PathToDefaults = request.PathToDefaults;
            SuccessCount = request.SuccessCount;
            FailedCount = request.FailedCount;
        }

        /// <summary>
        /// Closing the dialog by other means is treated as pressing OK. The caller gets true either
        /// way and never a false response from this dialog.
        /// </summary>
        protected override void CloseDialogAction()
        {
            OkAction();
        }

        private async void OkAction()
        {
            await FinishDialog(new BoolDialogResponse(true));
        }
    }
}
