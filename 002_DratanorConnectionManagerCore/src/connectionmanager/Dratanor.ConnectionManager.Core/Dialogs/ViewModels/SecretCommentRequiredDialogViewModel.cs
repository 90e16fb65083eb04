/*
 * Collects a comment and/or ticket number before a restricted secret is unlocked, then returns the
 * unlock result through the dialog. Prepare copies the secret, the user's email, the data provider
 * and the ticket systems from the request. Later edits to the selection, the comment or the ticket
 * field recompute which field labels carry an asterisk. SaveAction sends a RestrictSecret to check
 * the comment status and then fetch the secret data, storing any error text in
 * secretServerDataProviderError, which ValidateModel turns into a validation failure. The dialog
 * finishes successfully only when no errors remain, while cancel and close finish with Result
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.Validators;
using Dratanor.ConnectionManager.Core.Extensions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
// using Dratanor.ConnectionManager.Localization.Resources; (no part holds it; a namespace of this name would hide another one or a type the file names)
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Models;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels {
    /// <summary>
    /// Represents <see cref="SecretCommentRequiredDialogViewModel" /> dialog type
    /// </summary>
    public class SecretCommentRequiredDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse> {
        private string email;
        private string comment;
        private string secretName;
        private bool isInWaitState;
        private readonly ILogger<SecretCommentRequiredDialogViewModel> log;
        /// <summary>
        /// Stays empty until Prepare loads the localized reason label, so any label built before
        /// then has only the asterisk suffix.
        /// </summary>
        private string reasonText = "";
        private string reasonFieldName;
        private bool isCheckoutRequired;
        private string ticketSystemField;
        private string ticketSystemFieldName = "";
        private SecretServerSecret secret;
        private TicketSystem selectedTicketSystem;
        /// <summary>
        /// Holds the error text from the last save attempt; any non-empty value makes ValidateModel
        /// report a failure. GetSecretData clears it at the start, and it is reset after a
        /// successful finish.
        /// </summary>
        private string secretServerDataProviderError;
        private ISecretServerDataProvider secretServerDataProvider;

        public SecretCommentRequiredDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IMapper mapper, IAppWaitStateManager appWaitStateManager, ILoggerFactory logProvider)
            : base(navigationService, localization, validation, appWaitStateManager) {
            log = logProvider.CreateLogger<SecretCommentRequiredDialogViewModel>();

            // CanSubmit is re-queried whenever UpdateCommands runs, which every property-change
            // notification triggers through InterceptRaisePropertyChanged.
            SaveCommand = new MvxCommand(SaveAction, CanSubmit);
            CancelCommand = new MvxCommand(CancelAction);
        }

        /// <summary>
        /// Save comment command
        /// </summary>
        public IMvxCommand SaveCommand { get; set; }

        /// <summary>
        /// Cancel dialog command
        /// </summary>
        public IMvxCommand CancelCommand { get; set; }

        /// <summary>
        /// Used in xaml for collapsing Ticket textboxes
        /// </summary>
        public bool IsTicketSystemRequired { get; set; }

        /// <summary>
        /// List of all Ticket Systems
        /// </summary>
        public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

        /// <summary>
        /// Name of the secret.
        /// </summary>
        public string SecretName {
            get => secretName;
            set {
                secretName = value;
                RaisePropertyChanged(() => SecretName);
            }
        }

        /// <summary>
        /// Email of the user
        /// </summary>
        public string Email {
            get => email;
            set {
                email = value;
                RaisePropertyChanged(() => Email);
            }
        }

        /// <summary>
        /// Currently selected Ticket System
        /// </summary>
        public TicketSystem SelectedTicketSystem {
            get => selectedTicketSystem;
            set {
                selectedTicketSystem = value;
                RaisePropertyChanged(() => SelectedTicketSystem);

                // Recomputes the labels first; the block below may then overwrite them based on
                // the returned option.
                var forceRequire = UpdateRequirements();

                // The ticket label gets an asterisk unless only Comment is forced, and the reason
                // label gets one unless only Ticket is forced. For example, with Ticket forced and
                // display message "Ticket", the labels become "Ticket*" and the plain reason text.
                if (forceRequire != ForceRequireTicketSystemOptions.None) {
                    if (value != null) {
                        TicketSystemFieldName = value.DisplayMessage
                            + (forceRequire != ForceRequireTicketSystemOptions.Comment ? "*" : "");
                    }

                    ReasonFieldName = reasonText
                        + (forceRequire != ForceRequireTicketSystemOptions.Ticket ? "*" : "");
                }
            }
        }

        /// <summary>
        /// Field name for Ticket System Number
        /// </summary>
        public string TicketSystemFieldName {
            get => ticketSystemFieldName;
            set {
                ticketSystemFieldName = value;
                RaisePropertyChanged(() => TicketSystemFieldName);
            }
        }

        /// <summary>
        /// Ticket System Number to send to Secret Server
        /// </summary>
        public string TicketSystemField {
            get => ticketSystemField;
            set {
                ticketSystemField = value;
                RaisePropertyChanged(() => TicketSystemField);
                // Re-running UpdateRequirements here keeps the asterisks in step with the text
                // typed so far; the returned option is not needed.
                UpdateRequirements();
            }
        }

        /// <summary>
        /// Field name for comment
        /// </summary>
        public string ReasonFieldName {
            get => reasonFieldName;
            set {
                reasonFieldName = value;
                RaisePropertyChanged(() => ReasonFieldName);
            }
        }

        /// <summary>
        /// Whether the user will checkout this secret
        /// </summary>
        public bool IsCheckoutRequired
        {
            get => isCheckoutRequired;
            set
            {
                isCheckoutRequired = value;
                RaisePropertyChanged(() => IsCheckoutRequired);
            }
        }

        /// <summary>
        /// Comment to send to Secret Server
        /// </summary>
        public string Comment {
            get => comment;
            set {
                comment = value;
                RaisePropertyChanged(() => Comment);
                UpdateRequirements();
            }
        }

        /// <summary>
        /// Cancel dialog action
        /// </summary>
        private async void CancelAction() {
            await FinishDialog(new UnlockSecretResponse {
                Result = false,
            });
        }

        /// <summary>
        /// Save comment action : setup comment to send to server
        /// </summary>
        private async void SaveAction() {
            // Setting the flag before UpdateCommands makes CanSubmit return false, so Save stays
            // disabled while the server calls run.
            isInWaitState = true;
            UpdateCommands();
            SecretData secretData = null;

            // The wait state is disposed when this block ends, before validation runs and before
            // the dialog can close.
            using (await AppWaitState.CreateWaitState(appWaitStateManager)) {
                // secret is assigned in Prepare, so Prepare must run before Save can be used.
                var restrictSecret = new RestrictSecret {
                    SecretId = secret.Id,
                    Comment = Comment,
                    TicketSystemId = SelectedTicketSystem?.Id,
                    TicketNumber = TicketSystemField,
                    ForseCheckout = IsCheckoutRequired,
                };

                // Item1 is the success flag; Item2 carries the bad-request details used to build
                // the error text.
                var checkStatus = await secretServerDataProvider.CheckRequireCommentStatus(restrictSecret);

                // On failure the secret data is not fetched, so secretData stays null and the
                // stored error blocks the finish below.
                if (!checkStatus.Item1) {
                    secretServerDataProviderError = GetErrorStringFromJson(checkStatus.Item2);
                }
                else {
                    secretData = await GetSecretData(restrictSecret);
                }
            }

            // Validation runs after the server calls so the stored error text is taken into
            // account before HasErrors is read.
            ForseValidation();

            // With errors, the dialog stays open and the wait flag is cleared below, so the user
            // can correct the fields and save again.
            if (!HasErrors) {
                UnlockSecretResponse result = new UnlockSecretResponse {
                    Result = true,
                    SecretData = secretData,
                    UnlockData = new BulkUnlockData {
                        Comment = Comment,
                        TicketSystemId = SelectedTicketSystem?.Id,
                        TicketNumber = TicketSystemField
                    }
                };

                await FinishDialog(result);
                // Cleared so that a later validation does not report an error from this attempt.
                secretServerDataProviderError = default;
            }

            isInWaitState = false;
            UpdateCommands();
        }

        /// <summary>
        /// Re-parses ModelState as a JObject and appends "Field name : first value" for each
        /// property, with no separator between entries. For example, {"comment":["Required"]} gives
        /// "Field comment : Required". A null response, a null ModelState or an empty result falls
        /// back to a generic message and logs the response details.
        /// </summary>
        private string GetErrorStringFromJson(BadRequestResponse response) {
            string errorCode = string.Empty;
            JObject modelState = response?.ModelState == null ? null : JsonConvert.DeserializeObject<JObject>(response.ModelState.ToString());

            if (modelState != null) {
                foreach (var property in modelState.Properties()) {
                    errorCode += $"Field {property.Name} : {property.Value.First}";
                }
            }

            if (string.IsNullOrWhiteSpace(errorCode)) {
                errorCode = "Invalid request to the server.";
                log.LogError("Unhandled exception in GetErrorStringFromJson: {ErrorCode} - {Message}: {ModelState}", response?.ErrorCode, response?.Message, response?.ModelState?.ToString());
            }

            return errorCode;
        }

        /// <summary>
        /// Returns null when the call throws; the exception message then becomes the stored error
        /// and the exception is logged. For the three approval/denied access errors, the server's
        /// message is preferred, otherwise a localized Error_Comment text built from the error name
        /// is used.
        /// </summary>
        private async Task<SecretData> GetSecretData(RestrictSecret restrictSecret) {
            SecretData secretData = null;
            secretServerDataProviderError = string.Empty;

            try {
                secretData = await secretServerDataProvider.GetRestrictedSecretData(restrictSecret);

                if (secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalDenied ||
                    secretData.AccessSecretError == AccessSecretError.SecretAccessApprovalPending ||
                    secretData.AccessSecretError == AccessSecretError.AccessDenied) {
                    if (!string.IsNullOrWhiteSpace(secretData.ErrorMessage)) {
                        secretServerDataProviderError = secretData.ErrorMessage;
                    }
                    else {
                        secretServerDataProviderError = string.Format(TextSource.GetText("Error_Comment", secretData.AccessSecretError.ToString()));
                    }
                }
            }
            catch (Exception ex) {
                secretServerDataProviderError = ex.Message;

                log.LogError(ex, "Unhandled exception in GetSecretData:");
            }

            return secretData;
        }

        /// <summary>
        /// A null selection switches on the enum's default value. In the default branch either a
        /// comment or a ticket number suffices; for example, comment "x" with an empty ticket
        /// returns true.
        /// </summary>
        private bool CanSubmit() {
            if (isInWaitState) {
                return false;
            }

            var validTicket = !string.IsNullOrWhiteSpace(TicketSystemField);
            var validComment = !string.IsNullOrWhiteSpace(Comment);

            switch (SelectedTicketSystem?.ForceRequireTicketNumber ?? default(ForceRequireTicketSystemOptions)) {
                case ForceRequireTicketSystemOptions.Ticket:
                    return validTicket;
                case ForceRequireTicketSystemOptions.Comment:
                    return validComment;
                case ForceRequireTicketSystemOptions.Both:
                    return validTicket && validComment;
                default:
                    return validComment || validTicket;
            }
        }

        /// <summary>
        /// Updates the requirements for the given ticket or comment
        /// </summary>
        private ForceRequireTicketSystemOptions UpdateRequirements() {
            // Works on the underlying integer, and a missing ticket system counts as 0.
            var forceRequire = (int?)selectedTicketSystem?.ForceRequireTicketNumber ?? 0;

            // For option value 2, the ticket label is starred when the ticket is filled or the
            // comment is empty, and the reason label when the comment is filled or the ticket is
            // empty. For example, comment "x" with no ticket stars only the reason label, and two
            // empty fields star both.
            if (forceRequire == 2) {
                var validTicket = !string.IsNullOrWhiteSpace(TicketSystemField);
                var validComment = !string.IsNullOrWhiteSpace(Comment);

                TicketSystemFieldName = selectedTicketSystem.DisplayMessage + (validTicket || !validComment ? "*" : "");
                ReasonFieldName = reasonText + (validComment || !validTicket ? "*" : "" );
            }

            return (ForceRequireTicketSystemOptions)forceRequire;
        }

        /// <summary>
        /// Prepare new dialog
        /// </summary>
        /// <param name="request">Incoming request</param>
        public override void Prepare(UnlockSecretRequest request) {
            // Calls the base preparation before any state is copied from the request.
            base.Prepare();

            secret = request.Secret;
            // Assigns the field directly, so no change notification is raised for SecretName here.
            secretName = secret.Name;
            Email = request.User.Email;
            secretServerDataProvider = request.DataProvider;
            // A null or empty ticket system array leaves ticket entry off and TicketSystems null.
            IsTicketSystemRequired = (request.TicketSystems?.Length ?? 0) > 0;
            TicketSystems = IsTicketSystemRequired 
                ? new MvxObservableCollection<TicketSystem>(request.TicketSystems)
                : null;

            // reasonText must be loaded before SelectedTicketSystem is assigned, because that
            // setter builds the reason label from it.
            reasonText = localization.GetText("SecretAccessRequestDialogViewModel", "TextBlock_ReasonForRequest");
            SelectedTicketSystem = TicketSystems?.FirstOrDefault();
            // IsTicketSystemRequired is an auto-property with no notification of its own, so the
            // change is raised explicitly.
            RaisePropertyChanged(() => IsTicketSystemRequired);
            IsCheckoutRequired = request.IsCheckoutRequired;
        }

        /// <inheritdoc />
        protected override void CloseDialogAction() {
            // Closing the dialog is treated as a cancel, finishing with Result false.
            CancelAction();
        }

        /// <summary>
        /// Reports only the server-side error, as a failure whose property name is empty so it is
        /// not tied to any one field, and sets HasErrors to match.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation) {
            var validationResult = new ValidationResult();

            if (!string.IsNullOrEmpty(secretServerDataProviderError)) {
                validationResult = new ValidationResult(new List<ValidationFailure> {
                    new ValidationFailure("", secretServerDataProviderError)
                });
                HasErrors = true;
            }
            else {
                HasErrors = false;
            }

            return validationResult;
        }

        protected override void UpdateCommands() {
            base.UpdateCommands();
            // Makes the Save button re-evaluate CanSubmit after the base commands are refreshed.
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Each notification refreshes the commands, so edits to Comment or TicketSystemField can
        /// enable Save. The result NotIntercepted lets the notification still be raised.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs) {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
