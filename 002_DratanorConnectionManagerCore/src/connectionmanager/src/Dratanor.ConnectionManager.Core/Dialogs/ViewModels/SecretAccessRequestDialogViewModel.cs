/*
 * Drives a dialog that collects an access request for one secret (time window, ticket system,
 * ticket number and comment), sends it through the secret server data provider and returns the
 * outcome as an UnlockSecretResponse. Prepare must run first: it stores the secret, user email,
 * provider and ticket systems and starts the window at the current UTC time. The start, end and
 * time-range setters keep start no earlier than now and end no earlier than start, and copy both
 * into local-time properties. Every raised property change re-checks whether Submit can run. On
 * submit, a provider error is stored in a field that ValidateModel turns into a failure, which
 * keeps the dialog open; otherwise the dialog finishes with the unlock data.
 */
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Configuration;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Utils;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using AutoMapper;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class SecretAccessRequestDialogViewModel : DialogWithValidationViewModelBase<UnlockSecretRequest, UnlockSecretResponse>
{
    private string email;
    private string comment;
    private string secretName;
    private bool isInWaitState;
    private TimeRange timeRange;
    private readonly ILogger<SecretAccessRequestDialogViewModel> log;
    private DateTime endDateTime;
    private DateTime startDateTime;
    private string reasonFieldName;
    private string ticketSystemField;
    private DateTime endDateTimeLocal;
    private string ticketSystemFieldName = "";
    private SecretServerSecret secret;
    private DateTime currentServerTime;
    private DateTime startDateTimeLocal;
    private TicketSystem selectedTicketSystem;
    private string reasonText = "";
    /// <summary>
    /// Holds the last provider failure message. A null or empty value means no error, and
    /// ValidateModel reads it to decide HasErrors.
    /// </summary>
    private string secretServerDataProviderError;

    private ISecretServerDataProvider secretServerDataProvider;

    public SecretAccessRequestDialogViewModel(IMvxNavigationService navigationService,
        ILocalization localization,
        IValidation validation,
        IMapper mapper,
        IAppWaitStateManager appWaitStateManager,
        ILoggerFactory logProvider)
        : base(navigationService, localization, validation, appWaitStateManager)
    {
        log = logProvider.CreateLogger<SecretAccessRequestDialogViewModel>();
        // CanSubmit is the command's can-execute check, so Submit stays disabled until the
        // required ticket number or comment is present and no submit is in progress.
        SubmitCommand = new MvxCommand(SubmitAction, CanSubmit);
        CancelCommand = new MvxCommand(CancelAction);
      }

    public IMvxCommand SubmitCommand { get; set; }
    public IMvxCommand CancelCommand { get; set; }

    public bool IsTicketSystemRequired { get; set; }
    public MvxObservableCollection<TicketSystem> TicketSystems { get; set; }

    public string SecretName
    {
        get => secretName;
        set
        {
            secretName = value;
            RaisePropertyChanged(nameof(SecretName));
        }
    }

    public string Email
    {
        get => email;
        set
        {
            email = value;
            RaisePropertyChanged(nameof(Email));
        }
    }

    public TicketSystem SelectedTicketSystem
    {
        get => selectedTicketSystem;
        set
        {
            selectedTicketSystem = value;
            RaisePropertyChanged(nameof(SelectedTicketSystem));
            // UpdateRequirements returns the selected system's requirement mode, or the enum value
            // 0 when nothing is selected. A required field gets a trailing "*": the ticket label
            // unless the mode is Comment, the reason label unless it is Ticket. When the mode is
            // None, the labels keep their previous text.
            var mode = UpdateRequirements();
            if (mode != Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.None)
            {
                if (value != null)
                {
                    TicketSystemFieldName = value.DisplayMessage + (mode != Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Comment ? "*" : "");
                }

                ReasonFieldName = reasonText + (mode != Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Ticket ? "*" : "");
            }
        }
    }

    public TimeRange TimeRange
    {
        get => timeRange;

        set
        {
            // The equality guard stops re-selecting the same range from resetting the start time.
            // Any real change moves the start to now and recomputes the end for the new range.
            if (timeRange == value) return;
            timeRange = value;
            RaisePropertyChanged(nameof(TimeRange));
            SetStartDateTime(DateTime.Now.ToUniversalTime(), true);
        }
    }

    public string TimeZoneName => TimeZoneInfo.Local.StandardName;

    public IList<TimeRange> TimeRanges => Enum.GetValues(typeof(TimeRange)).Cast<TimeRange>().ToList();

    public DateTime CurrentServerTime
    {
        get => currentServerTime;
        set
        {
            currentServerTime = value;
            RaisePropertyChanged(nameof(CurrentServerTime));
        }
    }

    public DateTime StartDateTime
    {
        get => startDateTime;
        set => SetStartDateTime(value);
    }

    public DateTime EndDateTime
    {
        get => endDateTime;
        set
        {
            // Writes the field instead of the TimeRange setter, so a manual end edit switches to
            // Custom without resetting the start time. The chosen end is clamped to the start and
            // then passed through GetExpirationDate for the Custom range.
            timeRange = TimeRange.Custom;
            RaisePropertyChanged(nameof(TimeRange));
            UpdateEndDateTime(value < startDateTime ? startDateTime : value);
        }
    }

    /// <summary>
    /// Clamps the requested start to the current UTC time. For example, 09:00 requested at 10:00
    /// becomes 10:00. The end is recomputed when the caller asks for it, when the range is not
    /// Custom (so the end follows the range), or when the old end now falls before the new start.
    /// </summary>
    public void SetStartDateTime(DateTime dateTime, bool updateEnd = false)
    {
        var current = DateTime.Now.ToUniversalTime();
        startDateTime = dateTime < current ? current : dateTime;
        StartDateTimeLocal = startDateTime.ToLocalTime();
        RaisePropertyChanged(nameof(StartDateTime));
        if (updateEnd || timeRange != TimeRange.Custom || endDateTime < startDateTime)
        {
            UpdateEndDateTime(startDateTime);
        }
    }

    private void UpdateEndDateTime(DateTime dateTime)
    {
        // The end is derived from the start by the current range's GetExpirationDate and mirrored
        // into EndDateTimeLocal.
        endDateTime = timeRange.GetExpirationDate(dateTime);
        EndDateTimeLocal = endDateTime.ToLocalTime();
        RaisePropertyChanged(nameof(EndDateTime));
    }

    public DateTime StartDateTimeLocal
    {
        get => startDateTimeLocal;
        set
        {
            startDateTimeLocal = value;
            RaisePropertyChanged(nameof(StartDateTimeLocal));
        }
    }

    public DateTime EndDateTimeLocal
    {
        get => endDateTimeLocal;
        set
        {
            endDateTimeLocal = value;
            RaisePropertyChanged(nameof(EndDateTimeLocal));
        }
    }

    public string TicketSystemFieldName
    {
        get => ticketSystemFieldName;
        set
        {
            ticketSystemFieldName = value;
            RaisePropertyChanged(nameof(TicketSystemFieldName));
        }
    }

    public string TicketSystemField
    {
        get => ticketSystemField;
        set
        {
            ticketSystemField = value;
            RaisePropertyChanged(nameof(TicketSystemField));
            // Editing the ticket number can change which labels carry "*" when the requirement
            // mode is 2.
            UpdateRequirements();
        }
    }

    public string ReasonFieldName
    {
        get => reasonFieldName;
        set
        {
            reasonFieldName = value;
            RaisePropertyChanged(nameof(ReasonFieldName));
        }
    }

    public string Comment
    {
        get => comment;
        set
        {
            comment = value;
            RaisePropertyChanged(nameof(Comment));
            UpdateRequirements();
        }
    }

    /// <summary>
    /// Finishes with Result false. Closing the dialog by other means (CloseDialogAction) goes
    /// through here too.
    /// </summary>
    private async void CancelAction()
    {
        await FinishDialog(new UnlockSecretResponse { Result = false });
    }

    private async void SubmitAction()
    {
        // Setting the flag before UpdateCommands makes CanSubmit return false, so a second click
        // cannot start another request while this one runs. The finally block clears it on every
        // exit, including the early return.
        isInWaitState = true;
        UpdateCommands();

        SecretData secretData = null;

        try
        {
            // Only the provider round trip runs inside the app-wide wait state. Validation and
            // finishing happen after it is disposed.
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                secretData = await GetSecretData();
            }

            // ValidateModel in this class sets HasErrors from the error GetSecretData recorded, so
            // a failed request returns here and the dialog stays open with the message.
            ForseValidation();
            if (HasErrors)
            {
                return;
            }

            var response = new UnlockSecretResponse
            {
                Result = true,
                SecretData = secretData,
                UnlockData = new BulkUnlockData
                {
                    AccessRequestStartDate = StartDateTime,
                    AccessRequestExpirationDate = EndDateTime,
                    TicketSystemId = SelectedTicketSystem?.Id,
                    Comment = Comment,
                    TicketNumber = TicketSystemField
                }
            };
            await FinishDialog(response);
            secretServerDataProviderError = null;
        }
        finally
        {
            isInWaitState = false;
            UpdateCommands();
        }
    }

    /// <summary>
    /// Returns null on any failure and leaves the reason in secretServerDataProviderError. The
    /// error is reset to empty first, so a previous failure does not linger into this attempt.
    /// </summary>
    private async Task<SecretData> GetSecretData()
    {
        SecretData secretData = null;
        try
        {
            secretServerDataProviderError = string.Empty;

            var accessSecret = new AccessSecret
            {
                SecretId = secret.Id,
                StartDate = StartDateTime,
                ExpirationDate = EndDateTime,
                TicketSystemId = SelectedTicketSystem?.Id,
                Comment = Comment,
                TicketNumber = TicketSystemField
            };

            // The provider calls run on a thread-pool task. The secret state is fetched only after
            // the access request succeeds. A failed request stores the provider's message and
            // leaves secretData null.
            await Task.Run(async () =>
            {
                var accessSecretResult = await secretServerDataProvider.RequestSecretAccess(accessSecret);

                if (!accessSecretResult.IsSuccess)
                {
                    secretServerDataProviderError = accessSecretResult.ErrorMessage;
                }
                else
                {
                    secretData = await secretServerDataProvider.GetSecretState(secret.Id);
                }
            });
        }
        catch (Exception ex)
        {
            secretServerDataProviderError = ex.Message;
            log.LogError(ex, "Unhandled exception in GetSecretData: ");
        }

        return secretData;
    }

    private bool CanSubmit()
    {
        if (isInWaitState) return false;

        bool hasTicketNumber = !string.IsNullOrWhiteSpace(TicketSystemField);
        bool hasComment = !string.IsNullOrWhiteSpace(Comment);

        // With no ticket system selected, the check falls back to the Comment rule, so a non-blank
        // comment is needed. Any mode not listed accepts either a ticket number or a comment.
        // Whitespace-only text counts as missing.
        return (SelectedTicketSystem?.ForceRequireTicketNumber ?? Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Comment) switch
        {
            Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Ticket => hasTicketNumber,
            Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Comment => hasComment,
            Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions.Both => hasTicketNumber && hasComment,
            _ => hasTicketNumber || hasComment
        };
    }

    public override void Prepare(UnlockSecretRequest request)
    {
        base.Prepare();

        secret = request.Secret;
        // Assigns the field directly, so no change notification is raised for SecretName here.
        secretName = secret.Name;
        Email = request.User.Email;

        TimeRange = TimeRange.Custom;

        secretServerDataProvider = request.DataProvider;

        // True only for a non-empty array. A null or empty array leaves TicketSystems and
        // SelectedTicketSystem null.
        IsTicketSystemRequired = request.TicketSystems?.Length > 0;

        // Overrides the start chosen by the TimeRange assignment above with the current UTC time,
        // marked as Utc kind, and records the same instant as CurrentServerTime.
        StartDateTime = CurrentServerTime = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);

        TicketSystems = IsTicketSystemRequired ? new MvxObservableCollection<TicketSystem>(request.TicketSystems) : null;
        // reasonText must be loaded before SelectedTicketSystem is assigned, because that setter
        // builds ReasonFieldName from it.
        reasonText = localization.GetText("SecretAccessRequestDialogViewModel", "TextBlock_ReasonForRequest");
        SelectedTicketSystem = TicketSystems?.FirstOrDefault();
        RaisePropertyChanged(nameof(IsTicketSystemRequired));
    }

    protected override void CloseDialogAction()
    {
        CancelAction();
    }

    protected override ValidationResult ValidateModel(IValidation validation)
    {
        ValidationResult vr = new();

        if (!string.IsNullOrEmpty(secretServerDataProviderError))
        {
            // The failure has an empty property name, so it applies to the whole dialog rather
            // than to one field.
            vr = new ValidationResult(new List<ValidationFailure>() { new ValidationFailure("", secretServerDataProviderError) });
            HasErrors = true;
        }
        else
        {
            HasErrors = false;
        }

        return vr;
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        SubmitCommand.RaiseCanExecuteChanged();
    }

    private Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions UpdateRequirements()
    {
        // A null selection maps to 0. Only mode 2 adjusts the labels here, and it stars a field
        // that has text or whose counterpart is blank. For example, ticket "123" with no comment
        // stars only the ticket label, while two blank fields are both starred.
        var mode = (int?)selectedTicketSystem?.ForceRequireTicketNumber ?? 0;

        if (mode == 2)
        {
            bool hasTicketNumber = !string.IsNullOrWhiteSpace(TicketSystemField);
            bool hasComment = !string.IsNullOrWhiteSpace(Comment);
            TicketSystemFieldName = selectedTicketSystem.DisplayMessage + (hasTicketNumber || !hasComment ? "*" : "");
            ReasonFieldName = reasonText + (hasComment || !hasTicketNumber ? "*" : "");
        }

        return (Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ForceRequireTicketSystemOptions)mode;
    }

    /// <summary>
    /// Every raised property change re-evaluates the commands. NotIntercepted lets the notification
    /// continue to the view as usual.
    /// </summary>
    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        UpdateCommands();
        return MvxInpcInterceptionResult.NotIntercepted;
    }
}
