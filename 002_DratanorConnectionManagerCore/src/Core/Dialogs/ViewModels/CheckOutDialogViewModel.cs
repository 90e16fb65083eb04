/*
 * Drives a confirmation dialog that takes a string request and finishes with a BoolDialogResponse.
 * The result is true when OK is invoked and false when the dialog is closed, and both paths
 * complete through FinishDialog from the base class.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CheckOutDialogViewModel : DialogViewModelBase<string, BoolDialogResponse>
    {
        public CheckOutDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            OkCommand = new MvxCommand(OkAction);
        }

        public IMvxCommand OkCommand { get; private set; }

        /// <summary>
        /// Closing the dialog counts as declining, so the response is false rather than absent.
        /// </summary>
        protected async override void CloseDialogAction()
        {
            await FinishDialog(new BoolDialogResponse(false));
        }
        async void OkAction()
        {
            await FinishDialog(new BoolDialogResponse(true));
        }
    }
}
