/*
 * View model for a dialog that asks for a new user data folder and whether to copy data there,
 * showing the current folder beside it. Saving finishes the dialog with Result true plus the
 * chosen folder and copy flag. Cancelling or closing finishes it with Result false and no folder.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SelectUserDataLocationDialogViewModel : DialogViewModelBase<DummyRequest, SelectApplicationModeResponse>
    {
        #region Fields

        private bool copy;
        private string dataFolder;
        private string currentDataFolder;

        #endregion

        #region Constructor

        public SelectUserDataLocationDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IAppWaitStateManager appWaitStateManager, IAppSettings appSettings)
            : base(navigationService, localization, appWaitStateManager)
        {
            CancelCommand = new MvxCommand(CancelAction);
            // Read once here, so CurrentDataFolder does not follow later changes to the setting.
            currentDataFolder = appSettings.AppDataFolder;
            // Save is enabled only when a folder is entered; a null, empty or whitespace-only
            // value such as "  " keeps it disabled.
            SaveCommand = new MvxCommand(SaveAction, () => !string.IsNullOrWhiteSpace(dataFolder));
        }

        #endregion

        #region Public Properties

        public IMvxCommand SaveCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        #endregion

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }

        #region Bindable properties

        public string CurrentDataFolder => currentDataFolder;

        public string DataFolder
        {
            get => dataFolder;
            // UpdateCommands re-runs SaveCommand's can-execute check after every edit, so the Save
            // button tracks the typed folder.
            set { dataFolder = value; RaisePropertyChanged(nameof(DataFolder)); UpdateCommands(); }
        }

        public bool Copy
        {
            get => copy;
            set { copy = value; RaisePropertyChanged(nameof(Copy)); }
        }
        #endregion

        #region Close Dialog

        /// <summary>
        /// Routes the dialog's close request into the same false result that Cancel produces.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CloseAction();
        }

        private async void CancelAction()
        {
            await CloseAction();
        }

        private async Task CloseAction()
        {
            await FinishDialog(new SelectApplicationModeResponse { Result = false });
        }

        #endregion

        #region Select & Close

        private async void SaveAction()
        {
            await FinishDialog(new SelectApplicationModeResponse { Result = true, DataFolder = dataFolder, Copy = copy });
        }

        #endregion
    }
}
