/*
 * Drives a dialog that asks which launcher should open a named secret. Prepare copies the launcher
 * list, secret name and bulk-open flag from the request into bindable properties and preselects
 * the first launcher. Cancel, Launch and the base close action each end the dialog through
 * FinishDialog: Result false on cancel or close, true with the chosen launcher and checkbox state
 * on launch.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Linq;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectSecretLauncherDialogViewModel : DialogViewModelBase<SelectSecretLauncherRequest, SelectSecretLauncherResponse>
    {
        private SecretLauncher selectedLauncher;
        private string secretName;
        private bool showCheckbox;
        private bool useLauncherForOtherSecrets;

        public SelectSecretLauncherDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(() => CancelAction());
            LaunchCommand = new MvxCommand(() => LaunchAction());
        }

        public IMvxCommand CancelCommand { get; set; }
        public IMvxCommand LaunchCommand { get; set; }

        public override void Prepare(SelectSecretLauncherRequest request)
        {
            base.Prepare(request);

            Launchers = new MvxObservableCollection<SecretLauncher>(request.Launchers);
            // With an empty launcher list, FirstOrDefault leaves SelectedLauncher null.
            SelectedLauncher = Launchers.FirstOrDefault();
            SecretName = request.SecretName;
            // ShowCheckbox only mirrors IsBulkOpen, and UseLauncherForOtherSecrets is returned on
            // launch whatever ShowCheckbox is.
            ShowCheckbox = request.IsBulkOpen;
        }

        public MvxObservableCollection<SecretLauncher> Launchers { get; set; }
        public SecretLauncher SelectedLauncher
        { get => selectedLauncher; set { selectedLauncher = value; RaisePropertyChanged(nameof(SelectedLauncher)); } }
        public string SecretName { get => secretName; set { secretName = value; RaisePropertyChanged(nameof(SecretName)); } }
        public bool ShowCheckbox { get => showCheckbox; set { showCheckbox = value; RaisePropertyChanged(nameof(ShowCheckbox)); } }
        public bool UseLauncherForOtherSecrets
        { get => useLauncherForOtherSecrets; set { useLauncherForOtherSecrets = value; RaisePropertyChanged(nameof(UseLauncherForOtherSecrets)); } }

        /// <summary>
        /// Closing the dialog another way counts as a cancel, so the caller gets Result false and
        /// no launcher.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        /// <summary>
        /// The cancel response leaves Launcher unset.
        /// </summary>
        private async void CancelAction() => await FinishDialog(new SelectSecretLauncherResponse { Result = false });
        /// <summary>
        /// The response takes the selection and checkbox value as they stand when the command runs.
        /// </summary>
        private async void LaunchAction() => await FinishDialog(new SelectSecretLauncherResponse
        {
            Result = true,
            Launcher = SelectedLauncher,
            UseLauncherForOtherSecrets = UseLauncherForOtherSecrets
        });
    }
}
