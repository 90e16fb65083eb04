/*
 * Dialog view model that asks for a double-lock password, uses it to fetch a restricted secret
 * through the data provider passed in with the request, and closes with the secret data and
 * password. Prepare must run first, since it stores the secret and provider that GetSecretData
 * reads. Provider errors are kept in a field that ValidateModel turns into a validation failure,
 * and a failure keeps the dialog open. Password changes raise property notifications that
 * re-evaluate whether Continue is enabled.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SecretDoubleLockAccessDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
    {
        private readonly ILogger<SecretDoubleLockAccessDialogViewModel> log;

        public SecretDoubleLockAccessDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, IMapper mapper, IAppWaitStateManager appWaitStateManager, ILoggerFactory logProvider)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            log = logProvider.CreateLogger<SecretDoubleLockAccessDialogViewModel>();

            // Continue is enabled only while CanContinue finds a non-blank password, and its state
            // is refreshed through UpdateCommands on every property change.
            ContinueCommand = new MvxCommand(ContinueAction, CanContinue);
            CancelCommand = new MvxCommand(CancelAction);
            // Lets the view hand over the password as a SecureString directly instead of going
            // through the string Password setter.
            SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
        }

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        public IMvxCommand ContinueCommand { get; set; }

        public IMvxCommand CancelCommand { get; set; }

        public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

        private ISecretServerDataProvider secretServerDataProvider;
        private SecretServerSecret secret;
        /// <summary>
        /// ValidateModel treats null or empty as no error and reports any other value as a failure.
        /// </summary>
        private string secretServerDataProviderError;
        private SecureString securePassword;

        /// <summary>
        /// Cancelling closes with Result false and no secret data or password.
        /// </summary>
        private async void CancelAction() => await FinishDialog(new UnlockSecretResponse { Result = false });

        private async void ContinueAction()
        {
            SecretData secretData = null;

            // The fetch runs inside an app wait state, which is disposed as soon as the data
            // arrives and before validation runs.
            using(await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                secretData = await GetSecretData();
            }

            // Validation comes after the fetch so that HasErrors can reflect the error
            // GetSecretData just stored, and on an error the dialog stays open for another try.
            ForseValidation();

            if(HasErrors)
            {
                return;
            }

            var response = new UnlockSecretResponse
            {
                Result = true,
                SecretData = secretData,
                Password = SecurePassword,
                UnlockData = new BulkUnlockData { DoubleLockPassword = SecurePassword }
            };

            await FinishDialog(response);
            // Clears the stored error after closing so that a later validation does not report a
            // stale failure.
            secretServerDataProviderError = null;
        }

        private async Task<SecretData> GetSecretData()
        {
            SecretData secretData = null;

            // Resetting to empty at the start drops any error from a previous attempt, because
            // empty counts as no error in ValidateModel.
            secretServerDataProviderError = string.Empty;

            var restrictedSecret = new RestrictSecret
            {
                SecretId = secret.Id,
                DoubleLockPassword = new NetworkCredential(string.Empty, SecurePassword).Password
            };

            try
            {
                secretData = await secretServerDataProvider.GetRestrictedSecretData(restrictedSecret);

                // Only these three codes count as a failed unlock. Any other code leaves the error
                // empty, so the dialog can close with the returned data.
                if (secretData.AccessSecretError == AccessSecretError.SecretAccessDoubleLock ||
                    secretData.AccessSecretError == AccessSecretError.DoubleLockNoAccess ||
                    secretData.AccessSecretError == AccessSecretError.UnknownErrorCode)
                {
                    if (!string.IsNullOrWhiteSpace(secretData.ErrorMessage))
                    {
                        secretServerDataProviderError = secretData.ErrorMessage;
                    }
                    else
                    {
                        // When the server gave no message, this falls back to the localized
                        // Error_Password text, passing the error code name.
                        secretServerDataProviderError = string.Format(TextSource.GetText("Error_Password", secretData.AccessSecretError.ToString()));
                    }
                }
            }
            catch (Exception e)
            {
                log.LogError(e, $"Unhandled exception in {nameof(GetSecretData)}: ");
                // After an exception secretData stays null, and the message stored here is what
                // validation reports instead.
                secretServerDataProviderError = e.Message;
            }

            return secretData;
        }

        private bool CanContinue()
            => !string.IsNullOrWhiteSpace(new NetworkCredential(string.Empty, SecurePassword).Password);

        private SecureString SecurePassword
        {
            get => securePassword;
            set
            {
                securePassword = value;
                // Raising a change for Password goes through InterceptRaisePropertyChanged, which
                // calls UpdateCommands and so re-checks CanContinue.
                RaisePropertyChanged(() => Password);
            }
        }

        public string Password
        {
            // The getter always returns empty, so bound views never read the password back as
            // plain text, and the setter keeps it only as a SecureString.
            get => string.Empty;
            set => SecurePassword = value.ToSecureString();
        }

        private void SetPasswordAction(SecureString securePassword) => SecurePassword = securePassword;

        public override void Prepare(UnlockSecretRequest request)
        {
            // Base preparation runs first, and then the secret and data provider that
            // GetSecretData uses are stored.
            Prepare();

            secret = request.Secret;
            secretServerDataProvider = request.DataProvider;
        }

        /// <summary>
        /// Closing the dialog any other way is handled as a cancel.
        /// </summary>
        protected override void CloseDialogAction() => CancelAction();

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            var result = new ValidationResult();

            if (!string.IsNullOrEmpty(secretServerDataProviderError))
            {
                result = new ValidationResult(new List<ValidationFailure> { new ValidationFailure(string.Empty, secretServerDataProviderError) });
                HasErrors = true;
            }
            else
            {
                HasErrors = false;
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            // Re-queries CanContinue so the Continue button follows password edits.
            ContinueCommand.RaiseCanExecuteChanged();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            // Every property change refreshes the commands, and the notification itself still
            // passes through unchanged.
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
