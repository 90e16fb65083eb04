/*
 * Dialog view model that collects how local connections should be backed up (target file, whether
 * passwords are exported, or skipping the backup) and returns those choices as a
 * BackupLocalConnectionsResponse. The constructor presets the target path from app settings.
 * Changing the path or the skip flag re-evaluates whether Next is enabled. Next returns the
 * choices with Result true, while Cancel and closing the window both return only Result false.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class BackupLocalConnectionsDialogViewModel : DialogViewModelBase<DummyRequest, BackupLocalConnectionsResponse>
    {
        public BackupLocalConnectionsDialogViewModel(IMvxNavigationService service, ILocalization localization, IAppWaitStateManager appWaitStateManager,
            IAppSettings appSettings) : base(service, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelAction);
            // NextCommand must exist before BackupFile is assigned below, because the BackupFile
            // setter calls UpdateCommands, which calls NextCommand.RaiseCanExecuteChanged.
            NextCommand = new MvxCommand(NextAction, CanNext);
            // Default path is the app data folder joined with the configured backup file name, set
            // through the property so change notification fires.
            BackupFile = Path.Combine(appSettings.AppDataFolder, appSettings.BackupFileName);
        }

        public IMvxCommand NextCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            // Makes bound controls re-query CanNext after BackupFile or ContinueWithoutBackup
            // changes.
            NextCommand.RaiseCanExecuteChanged();
        }

        private string backupFile;
        public string BackupFile
        {
            get => backupFile;
            set
            {
                backupFile = value;
                RaisePropertyChanged(nameof(BackupFile));
                UpdateCommands();
            }
        }

        private bool isExportPasswords;
        public bool IsExportPasswords
        {
            get => isExportPasswords;
            set
            {
                // No UpdateCommands here, since CanNext does not read this flag.
                isExportPasswords = value;
                RaisePropertyChanged(nameof(IsExportPasswords));
            }
        }

        private bool continueWithoutBackup;
        public bool ContinueWithoutBackup
        {
            get => continueWithoutBackup;
            set
            {
                continueWithoutBackup = value;
                this.RaisePropertyChanged(nameof(ContinueWithoutBackup));
                this.UpdateCommands();
            }
        }

        private bool CanNext()
        {
            // For example, a path of "  " with the skip flag off disables Next, while turning the
            // skip flag on enables it even with that blank path.
            return ContinueWithoutBackup || !string.IsNullOrWhiteSpace(BackupFile);
        }

        private async void NextAction()
        {
            // Reads the backing fields, so the response holds the values as they were when Next
            // ran.
            await FinishDialog(new BackupLocalConnectionsResponse
            {
                ContinueWithoutBackup = continueWithoutBackup,
                IsExportPasswords = isExportPasswords,
                BackupFile = backupFile,
                Result = true
            });
        }

        private async void CancelAction()
        {
            // Only Result is set, so the other response fields keep their defaults.
            await FinishDialog(new BackupLocalConnectionsResponse { Result = false });
        }

        protected override void CloseDialogAction()
        {
            // Closing the window is treated exactly like pressing Cancel.
            CancelAction();
        }
    }
}
