/*
 * Collects a list of RDP file paths and returns it to the caller. Paths enter through
 * AddFilesCommand and leave through RemoveCommand. After each change, UpdateCommands re-evaluates
 * FinishCommand, which is enabled only while at least one path is listed. Finish returns the paths
 * as a copied list with Result set to true. Cancel and closing the dialog both return an
 * ImportRdpResponse with no fields set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ImportRdpDialogViewModel : DialogViewModelBase<DummyRequest, ImportRdpResponse>
    {
        private MvxObservableCollection<string> rdpFiles = new MvxObservableCollection<string>();

        public ImportRdpDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager) : base(
            navigationService,
            localization,
            appWaitStateManager)
        {
            // CanFinish is re-checked only when RaiseCanExecuteChanged is called, and
            // UpdateCommands is what calls it.
            FinishCommand = new MvxCommand(FinishAction, CanFinish);
            AddFilesCommand = new MvxCommand<List<string>>(AddFilesAction);
            RemoveCommand = new MvxCommand<string>(RemoveAction);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand FinishCommand { get; private set; }
        public IMvxCommand<List<string>> AddFilesCommand { get; private set; }
        public IMvxCommand<string> RemoveCommand { get; private set; }

        /// <summary>
        /// Replacing the collection raises a property change, which refreshes the commands through
        /// InterceptRaisePropertyChanged. Adding to or removing from the collection raises no such
        /// change, so the add and remove actions call UpdateCommands themselves.
        /// </summary>
        public MvxObservableCollection<string> RdpFiles
        {
            get => rdpFiles;
            set
            {
                rdpFiles = value;
                RaisePropertyChanged(() => RdpFiles);
            }
        }

        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);
        }

        private async void CancelAction()
        {
            await FinishDialog(new ImportRdpResponse());
        }
        
        private async void FinishAction()
        {
            // ToList takes a snapshot, so later edits to RdpFiles do not alter the response
            // already returned.
            await FinishDialog(new ImportRdpResponse
            {
                Result = true,
                RdpFiles = new RdpFiles
                {
                    Files = RdpFiles.ToList()
                }
            });
        }

        private bool CanFinish()
        {
            return RdpFiles.Count > 0;
        }

        /// <summary>
        /// Null or empty paths and paths already listed are skipped. For example, a.rdp, an empty
        /// string, a.rdp again and b.rdp add only a.rdp and b.rdp, and the commands refresh once
        /// per added path.
        /// </summary>
        private void AddFilesAction(List<string> paths)
        {
            paths.ForEach(path =>
            {
                if (!string.IsNullOrEmpty(path) && !rdpFiles.Contains(path))
                {
                    RdpFiles.Add(path);
                    UpdateCommands();
                }
            });
        }

        private void RemoveAction(string filePath)
        {
            RdpFiles.Remove(filePath);
            UpdateCommands();
        }

        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            FinishCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property change this view model raises refreshes the command states, and the
        /// notification then continues without being blocked.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(
            System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
