/*
 * View model for a dialog describing an upgrade, where both the Continue button and closing the
 * window end the dialog with a BoolDialogResponse of false.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    /// <summary>
    /// View model for displaying information about the upgrade
    /// </summary>
    public class AboutUpgradeDialogViewModel : DialogViewModelBase<bool, BoolDialogResponse>
    {
        public AboutUpgradeDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization, appWaitStateManager)
        {
            // Continue takes no parameter, so its response is always false.
            ContinueCommand = new MvxCommand(ContinueAction);
        }

        private async void ContinueAction()
        {
            await FinishDialog(new BoolDialogResponse(false));
        }

        public IMvxCommand ContinueCommand { get; private set; }

        protected override void CloseDialogAction()
        {
            // Closing the window gives the same false response as Continue.
            FinishDialog(new BoolDialogResponse(false));
        }
    }
}
