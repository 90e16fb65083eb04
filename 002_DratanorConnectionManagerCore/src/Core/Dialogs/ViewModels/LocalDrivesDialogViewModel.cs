/*
 * Runs a dialog where the user chooses which local drives to share. Prepare seeds the selection
 * from the request, and SetDrivesCommand then supplies the full drive list, which trims that
 * selection. CheckCommand toggles single drives, and Finish or Cancel ends the dialog with a
 * response. Every property change refreshes command state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class LocalDrivesDialogViewModel : DialogViewModelBase<LocalDrivesRequest, LocalDrivesResponse>
    {
        private List<string> drives;
        private MvxObservableCollection<string> sharedDrives;

        public LocalDrivesDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization, appWaitStateManager)
        {
            CheckCommand = new MvxCommand<string>(CheckAction);
            CancelCommand = new MvxCommand(()=> CancelAction());
            FinishCommand = new MvxCommand(()=> FinishAction());
            SetDrivesCommand = new MvxCommand<List<string>>(SetDrivesAction);
        }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand FinishCommand { get; private set; }

        public IMvxCommand<string> CheckCommand { get; private set; }
        
        public IMvxCommand SetDrivesCommand { get; private set; }

        public List<string> Drives
        {
            get => drives;
            set
            {
                drives = value;
                // Keeps only drives that are already selected, in list order. A null selection
                // selects every drive: with selection {C:, D:} and drives [C:, E:] the result is
                // [C:], while a null selection gives [C:, E:].
                SharedDrives = new MvxObservableCollection<string>(drives.Where(drive => sharedDrives == null || sharedDrives.Contains(drive)));
            }
 
        }

        public MvxObservableCollection<string> SharedDrives
        {
            get => sharedDrives;
            set
            {
                sharedDrives = value;
                RaisePropertyChanged(() => SharedDrives);
            }
        }

        public override void Prepare(LocalDrivesRequest request)
        {
            base.Prepare(request);
            // Not sharing gives an empty selection. Sharing with no listed drives gives null,
            // which the Drives setter widens to all drives. Otherwise the requested drives are
            // copied. Toggling and finishing use this selection after Drives has been set.
            sharedDrives = request.ShareDrives ? (request.Drives == null || !request.Drives.Any() ? null : new MvxObservableCollection<string>(request.Drives)) : new MvxObservableCollection<string>();
        }

        private void SetDrivesAction(List<string> drives)
        {
            Drives = drives;
        }

        private async void CancelAction()
        {
            await FinishDialog(new LocalDrivesResponse());
        }

        private async void FinishAction()
        {
            // Drives is null when every drive or no drive is selected. With three drives, picking
            // all three sends ShareDrives true and Drives null, while picking two sends just those
            // two.
            await FinishDialog(new LocalDrivesResponse
            {
                Result = true,
                ShareDrives = sharedDrives.Count > 0,
                Drives = sharedDrives.Count != drives.Count && sharedDrives.Count != 0 ? sharedDrives.ToList() : null
            });
        }

        private void CheckAction(string path)
        {
            // Toggles the drive in or out of the selection.
            if (sharedDrives.Contains(path))
            {
                sharedDrives.Remove(path);
            }
            else
            {
                sharedDrives.Add(path);
            }
            UpdateCommands();
        }

        /// <summary>
        /// Closing the dialog is treated as cancelling, so Result keeps its default.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            FinishCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Runs for every property change, and returns NotIntercepted so the change
            // notification is still raised.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
