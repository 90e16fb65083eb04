/*
 * Edits a copy of a folder passed in by the request and hands that copy back when the user
 * confirms. Prepare keeps the original and builds a mapped copy, and Name and ParentFolder read
 * and write only the copy. Every property change passes through InterceptRaisePropertyChanged,
 * which re-evaluates whether Confirm can run. Confirm needs a non-empty name, a real change
 * against the original, and a secret name for Secret Server credentials. On confirm, validation
 * runs, the credentials are written onto the copy, and the dialog finishes with it; Cancel and
 * closing the dialog finish with Result false.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EditFolderDialogViewModel : RepositoryEntityDialogViewModel<EditFolderRequest, FolderDialogResponse>
    {
        /// <summary>
        /// The folder from the request, kept unchanged so CanConfirm can tell whether anything was
        /// edited.
        /// </summary>
        private SecretFolder    secretFolder;
        /// <summary>
        /// The working copy that the bound properties change and that Confirm returns.
        /// </summary>
        private SecretFolder    updatedFolder;

        private readonly IFolderIsUnequalValidator folderIsUnequalValidator;
        private readonly IMapper            mapper;

        public EditFolderDialogViewModel(IMvxNavigationService navigationService,
                                         ILocalization localization,
                                         IValidation     validation,
                                         IMapper mapper,
                                         Func<IFolderIsUnequalValidator> folderIsUnequalValidator,
                                         IAppWaitStateManager appWaitStateManager,
                                         ILocalRepositoryContentManager localSecretManager,
                                         IAppSettings appSettings) : base (navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            // The factory is invoked once here, so this view model uses one validator instance for
            // its whole lifetime.
            this.folderIsUnequalValidator = folderIsUnequalValidator();
            this.mapper = mapper;

            ConfirmCommand = new MvxCommand(ConfirmAction, CanConfirm);
            CancelCommand  = new MvxCommand(CancelAction);
        }

        public IMvxCommand ConfirmCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        /// <summary>
        /// Must run before the view reads Name or ParentFolder or evaluates Confirm, because those
        /// dereference updatedFolder.
        /// </summary>
        public override void Prepare(EditFolderRequest request)
        {
            base.Prepare(request);
            SetCredentials(request.Folder.Credentials);
            secretFolder     = request.Folder;
            // Mapping to a new SecretFolder means edits land on the copy and leave request.Folder
            // as it was.
            updatedFolder    = mapper.Map<SecretFolder>(secretFolder);
        }

        private void SetPasswordAction(SecureString securePassword)
        {
            SecurePassword      = securePassword;
        }

        private async void SelectSecretAction()
        {
            var result = await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest, SelectSecretServerSecretResponse>(new DummyRequest());
            if (result != null && result.Result)
            {
                SelectedSecret = result.SelectedSecret;
            }
        }
        private bool CanConfirm()
        {
            var isValidSsCreds = IsValidSecretServerCredentials(GetCredentials());
            // Enabled only when all three checks hold. For example, with the name left as "A" and
            // the credentials untouched, the second check is false and Confirm stays disabled;
            // renaming to "B" enables it if any Secret Server credentials name a secret.
            return !string.IsNullOrEmpty(Name) && ((!secretFolder.Equals(updatedFolder) || !this.IsEqualCredentials(updatedFolder.Credentials))) && isValidSsCreds;
        }

        private bool IsValidSecretServerCredentials(Credentials credentials)
        {
            var isValid = true;
            // Null credentials and any type other than SecretServerCredentials count as valid;
            // only Secret Server credentials with a blank SecretName fail.
            if (credentials is not null && credentials is SecretServerCredentials secretServerCredentials)
            {
                isValid = !string.IsNullOrWhiteSpace(secretServerCredentials.SecretName);
            }
            return isValid;
        }

        public string Name
        {
            get 
            { 
                return updatedFolder.Name; 
            }
            set
            {
                updatedFolder.Name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }
        public string ParentFolder
        {
            get
            {
                return updatedFolder.FolderPath;
            }
            set
            {
                updatedFolder.FolderPath = value;
                RaisePropertyChanged(nameof(ParentFolder));
            }
        }

        private async void CancelAction()
        {
            await FinishDialog(new FolderDialogResponse() { Result = false });
        }

        private async void ConfirmAction()
        {
            ForseValidation();
            if (HasErrors)
            {
                return;
            }
            // The credentials are copied onto the folder only here, after validation passes, so
            // during editing the copy keeps the original credentials for IsEqualCredentials to
            // compare against.
            updatedFolder.Credentials = GetCredentials();
            await FinishDialog(new FolderDialogResponse() { Result = true, Folder = updatedFolder });
        }
        /// <summary>
        /// Runs the general validator on the copy first. Only when the credentials are unchanged
        /// and that result is valid does it also run the uniqueness check. If that check fails, the
        /// result is replaced by one failure on Name with localized text.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = validation.Validate(updatedFolder);
            if (this.IsEqualCredentials(updatedFolder.Credentials) && result.IsValid &&
               !folderIsUnequalValidator.Validate(updatedFolder, true).Result)
            {
                result = new ValidationResult(
                    new List<ValidationFailure>
                    {
                        new ValidationFailure(
                            nameof(Name),
                            TextSource.GetText("Validation_FolderNameIsNotUnequal"))
                    });
            }   
            return result;
        }
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            ConfirmCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Refreshes the command state before each change notification and then lets the
        /// notification go ahead.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.AllowChange;
        }

        /// <summary>
        /// Closing the window is handled the same way as Cancel.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelAction();
        }
    }
}
