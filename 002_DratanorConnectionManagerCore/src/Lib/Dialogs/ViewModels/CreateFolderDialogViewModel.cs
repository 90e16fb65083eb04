/*
 * Runs the dialog that names a new folder at a target path and returns it to the caller. Prepare
 * stores the request's folder object and target path. Every property change goes through
 * InterceptRaisePropertyChanged, which re-evaluates whether Confirm is enabled. Confirm validates,
 * writes the typed name and credentials into that folder object and finishes with it, while Cancel
 * and closing the dialog both finish with Result false.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using FluentValidation.Results;
using MvvmCross.ViewModels;
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateFolderDialogViewModel : RepositoryEntityDialogViewModel<CreateFolderRequest, FolderDialogResponse>
    {
        private string targetPath;
        private string name;
        private SecretFolder secretFolder;

        private readonly IFolderIsUnequalValidator folderIsUnequalValidator;

        public CreateFolderDialogViewModel(
            IMvxNavigationService navigationService, ILocalization localization, IValidation validation,
            Func<IFolderIsUnequalValidator> folderIsUnequalValidator,
            IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            // The factory is called once here, so the dialog keeps a single validator instance for
            // its whole life.
            this.folderIsUnequalValidator = folderIsUnequalValidator();

            ConfirmCommand = new MvxCommand(ConfirmAction, CanConfirm);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand ConfirmCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public string TargetPath
        {
            get { return targetPath; }
            set
            {
                targetPath = value;
                RaisePropertyChanged(nameof(TargetPath));
            }
        }

        public override void Prepare(CreateFolderRequest request)
        {
            base.Prepare(request);
            // ConfirmAction and ValidateModel both dereference this folder, so Prepare must run
            // with a non-null Folder before either is used.
            this.secretFolder = request.Folder;
            this.TargetPath = request.TargetPath;
        }

        private bool CanConfirm()
        {
            // Confirm stays disabled while Name is null or empty, and also whenever the base
            // reports that credentials cannot be saved.
            return !string.IsNullOrEmpty(Name) && CanSaveCredentials();
        }

        private async void CancelAction()
        {
            await FinishDialog(new FolderDialogResponse
            {
                Result = false
            });
        }

        private async void ConfirmAction()
        {
            // The button only checks for a non-empty name, so the model rules and the uniqueness
            // check in ValidateModel are triggered from here; any error leaves the dialog open
            // with nothing returned.
            ForseValidation();
            if (HasErrors)
            {
                return;
            }

            secretFolder.Name = Name;
            secretFolder.Credentials = GetCredentials();

            await FinishDialog(new FolderDialogResponse
            {
                Result = true,
                Folder = secretFolder
            });
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // The name is copied onto the folder first because the validators inspect the folder
            // object, not the Name property.
            secretFolder.Name = Name;
            var result = validation.Validate(secretFolder);
            // Uniqueness is checked only when the model rules pass, and the check is waited on
            // synchronously. A failure replaces the whole result with a single error attached to
            // the Name property.
            if (result.IsValid && !folderIsUnequalValidator.Validate(secretFolder, true).Result)
            {
                result = new ValidationResult(new List<ValidationFailure>() { new ValidationFailure(nameof(Name), TextSource.GetText("Validation_FolderNameIsNotUnequal")) });
            }
            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();

            ConfirmCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Any raised property, not only Name, refreshes the commands, so Confirm's enabled
            // state follows each edit. Returning NotIntercepted lets the notification still reach
            // the view.
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        protected override void CloseDialogAction()
        {
            // Closing the dialog reports the same false result as pressing Cancel.
            CancelAction();
        }
    }
}
