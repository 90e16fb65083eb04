/*
 * Shows a dialog that asks the user to confirm checking out a secret, runs the checkout through
 * the data provider and closes with the returned secret data, or stays open and shows the error.
 * Prepare stores the secret and provider from the request, and both must be set before a submit.
 * Submit fetches under an app wait state, then forces validation, which turns the stored error
 * text into a validation failure. The dialog closes with a positive result only when no error
 * remains. Cancel and window close both finish with Result false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
// using Dratanor.ConnectionManager.Core.MvvmCross; (no part holds it; a namespace of this name would hide another one the file names)
using FluentValidation.Results;
using System.Threading.Tasks;
using Rebex;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.Core.Utils;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class SecretCheckoutRequiredDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
    {
        /// <summary>
        /// True while a submit is running; CanSubmit reads it so the command stays disabled and a
        /// second checkout cannot start.
        /// </summary>
        private bool isInWaitState;
        private readonly ILogger<SecretCheckoutRequiredDialogViewModel> log;
        private SecretServerSecret secret;
        /// <summary>
        /// Empty or null means no error, and any other text is reported by ValidateModel as a
        /// failure.
        /// </summary>
        private string secretServerDataProviderError;
        private ISecretServerDataProvider secretServerDataProvider;


        public SecretCheckoutRequiredDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IMapper mapper, IAppWaitStateManager appWaitStateManager, ILoggerFactory logProvider) :
            base(navigationService, localization, validation, appWaitStateManager)
        {
            this.log = logProvider.CreateLogger<SecretCheckoutRequiredDialogViewModel>();
            SubmitCommand = new MvxCommand(SubmitAction, CanSubmit);
            CancelCommand = new MvxCommand(CancelAction);
        }

        public IMvxCommand SubmitCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }

        private async void CancelAction()
        {
            await FinishDialog(new UnlockSecretResponse { Result = false });
        }

        private async void SubmitAction()
        {
            // Set before the first await so the command is already disabled while the checkout is
            // pending.
            isInWaitState = true;
            UpdateCommands();

            SecretData secretData = null;

            using (var waitState = await AppWaitState.CreateWaitState(this.appWaitStateManager))
            {
                secretData = await GetSecretData();
            }

            // Must follow the fetch, because validation reads the error string that GetSecretData
            // just wrote and sets HasErrors from it.
            ForseValidation();
            if (!HasErrors)
            {
                var response = new UnlockSecretResponse
                {
                    Result = true,
                    SecretData = secretData,
                    UnlockData = new BulkUnlockData { CheckoutConfirmed = true }
                };
                await FinishDialog(response);
                // Cleared after the dialog finishes so a stale error is not shown if the view
                // model is reused.
                this.secretServerDataProviderError = null;
            }

            // Reset on both paths, so after an error the dialog stays open and the user can retry.
            isInWaitState = false;
            UpdateCommands();
        }

        private async Task<SecretData> GetSecretData()
        {
            SecretData secretData = null;

            // Reset on each attempt so an earlier failure does not block a later successful
            // checkout.
            this.secretServerDataProviderError = string.Empty;

            try
            {
                secretData = await this.secretServerDataProvider.CheckoutSecret(this.secret);

                // Only these two error kinds produce a message, and any other value passes through
                // as success. For example, AccessDenied with a blank ErrorMessage gives the
                // localized Error_Checkout text with "AccessDenied" as its argument.
                if (secretData.AccessSecretError == AccessSecretError.AccessDenied ||
                    secretData.AccessSecretError == AccessSecretError.SecretCheckedOut)
                {
                    if (!String.IsNullOrWhiteSpace(secretData.ErrorMessage))
                    {
                        this.secretServerDataProviderError = secretData.ErrorMessage;
                    }
                    else
                    {
                        this.secretServerDataProviderError = String.Format(
                        this.TextSource.GetText("Error_Checkout", secretData.AccessSecretError.ToString())
                    );
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception text becomes the validation error, and secretData stays null, so
                // the submit keeps the dialog open.
                this.secretServerDataProviderError = ex.Message;
                this.log.LogError(ex, "Unhandled exception in GetSecretData:");
            }

            return secretData;
        }

        private bool CanSubmit()
        {
            return !isInWaitState;
        }

        public override void Prepare(
            UnlockSecretRequest request)
        {
            // Runs the base preparation before the request fields are stored.
            base.Prepare();

            this.secret = request.Secret;
            this.secretServerDataProvider = request.DataProvider;

        }

        /// <summary>
        /// Closing the window takes the cancel path, so the caller still gets Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            this.CancelAction();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            ValidationResult result = new ValidationResult();
            if (!string.IsNullOrEmpty(this.secretServerDataProviderError))
            {
                // The empty property name keeps the failure from being tied to any one field.
                result = new ValidationResult(new List<ValidationFailure>() { new ValidationFailure(String.Empty, this.secretServerDataProviderError) });
                this.HasErrors = true;
            }
            else
            {
                this.HasErrors = false;
            }

            return result;
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            this.SubmitCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Any property change refreshes command states, and the change notification itself still
        /// goes out.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
