/*
 * Backs a dialog that asks where to export an entity and whether to include its password. Prepare
 * fills in the entity name, and the user edits ExportPath and IsExportPassword through bindings.
 * Export or Cancel then ends the dialog with an ExportEntityResponse whose Result tells the caller
 * which was chosen.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ExportEntityDialogViewModel : DialogViewModelBase<ExportEntityRequest, ExportEntityResponse>
    {
        public ExportEntityDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager)
            : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelAction);
            // Export is enabled only while CanExport holds. ExportCommand must exist before
            // ExportPath is first set, because the setter calls RaiseCanExecuteChanged on it.
            ExportCommand = new MvxCommand(ExportAction, CanExport);
        }

        private string entityName;
        private bool isExportPassword;
        private string exportPath;

        public IMvxCommand CancelCommand { get; set; }
        public IMvxCommand ExportCommand { get; set; }

        public string EntityName
        {
            get { return entityName; }
            set
            {
                entityName = value;
                RaisePropertyChanged();
            }
        }

        public bool IsExportPassword
        {
            get { return isExportPassword; }
            set
            {
                isExportPassword = value;
                RaisePropertyChanged();
            }
        }

        public string ExportPath
        {
            get { return exportPath; }
            set
            {
                exportPath = value;
                RaisePropertyChanged();
                // Re-evaluates CanExport after every path change, so the command's enabled state
                // follows the typed path.
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public override void Prepare(ExportEntityRequest request)
        {
            base.Prepare(request);

            EntityName = request.EntityName;
        }

        /// <summary>
        /// Closing the dialog counts as cancelling, so the caller gets Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        /// <summary>
        /// Whitespace counts as empty: a path of three spaces leaves Export disabled, while "a"
        /// enables it.
        /// </summary>
        private bool CanExport()
        {
            return !string.IsNullOrWhiteSpace(ExportPath);
        }

        private async void ExportAction()
        {
            // Sends the current bound values; IsExportPassword is passed along, although only
            // ExportPath gates the command.
            await FinishDialog(new ExportEntityResponse
            {
                Path = ExportPath,
                IsExportPassword = IsExportPassword, 
                Result = true
            });
        }

        private async void CancelAction()
        {
            // Only Result is set, so Path and IsExportPassword keep whatever defaults
            // ExportEntityResponse gives them.
            await FinishDialog(new ExportEntityResponse { Result = false});
        }
    }
}
