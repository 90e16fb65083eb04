/*
 * Runs a dialog that asks for a backup folder and answers with a yes/no response. Next is enabled
 * only while the folder text is not blank; it runs validation under a wait state and finishes with
 * true when no errors remain. Exit asks for confirmation first, while closing the dialog or
 * receiving a sign-in-canceled message finishes with false at once. Every exit path goes through
 * FinishDialog, which drops the messenger subscription before completing.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class BackupStorageDialogViewModel : DialogWithValidationViewModelBase<DummyRequest, BoolDialogResponse>
{
    private readonly ILogger<BackupStorageDialogViewModel> log;
    private string backupFolder;
    private string backupError;
    private readonly IMvxMessenger messenger;
    private readonly IAppSettings appSettings;
    private readonly IBrowserManager browserManager;
    private readonly IConfigurationManager configurationManager;
    /// <summary>
    /// Kept so FinishDialog can unsubscribe the sign-in-canceled handler.
    /// </summary>
    private readonly MvxSubscriptionToken signinCanceledMessageToken;

    public BackupStorageDialogViewModel(IMvxNavigationService service,
        IMvxMessenger messenger,
        ILocalization localization,
        IValidation validation,
        IAppWaitStateManager appWaitStateManager,
        IConfigurationManager configurationManager,
        IBrowserManager browserManager,
        IAppSettings appSettings, 
        ILoggerFactory logProvider)
        : base(service, localization, validation, appWaitStateManager)
    {
        this.messenger = messenger;
        this.appSettings = appSettings;
        this.browserManager = browserManager;
        ExitCommand = new MvxCommand(ExitAction);
        this.configurationManager = configurationManager;
        // CanNext is queried again each time UpdateCommands raises CanExecuteChanged on this
        // command.
        NextCommand = new MvxCommand(NextAction, CanNext);
        LearnMoreCommand = new MvxCommand(LearnMoreAction);
        log = logProvider.CreateLogger<BackupStorageDialogViewModel>();

        // Subscribing on the main thread runs the handler on the UI thread, where it can finish
        // the dialog directly.
        signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);

    }

    public IMvxCommand NextCommand { get; set; }

    public IMvxCommand ExitCommand { get; set; }

    public IMvxCommand LearnMoreCommand { get; set; }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        // Next is refreshed here in addition to whatever commands the base class updates.
        NextCommand.RaiseCanExecuteChanged();
    }

    public string BackupFolder
    {
        get => backupFolder;
        set 
        { 
            backupFolder = value;
            RaisePropertyChanged(() => BackupFolder);
            // Updating commands on each set keeps Next in step with the text, so a value of "   "
            // leaves it disabled.
            UpdateCommands();
        }
    }

    protected override async Task FinishDialog(BoolDialogResponse response)
    {
        // Unsubscribing before finishing means a later sign-in-canceled message cannot call
        // FinishDialog a second time.
        messenger.Unsubscribe<SigninCanceledMessage>(signinCanceledMessageToken);
        await base.FinishDialog(response);
    }

    private async void SigninCanceledAction(SigninCanceledMessage obj)
    {
        await FinishDialog(new BoolDialogResponse(false));
    }

    private bool CanNext()
    {
        // Whitespace-only input counts as empty.
        return !string.IsNullOrWhiteSpace(BackupFolder);
    }

    private async void NextAction()
    {
        // The using declaration releases the wait state when the method ends, so it covers both
        // validation and finishing.
        using var waitState = await AppWaitState.CreateWaitState(appWaitStateManager);

        ForseValidation();

        if (!HasErrors)
        {
           await FinishDialog(new BoolDialogResponse(true));

        }
        // The error is cleared after each attempt, so the next validation passes unless
        // backupError is set again.
        backupError = null;
        UpdateCommands();
    }

    private async void ExitAction()
    {
        // The dialog is finished only when the user confirms. Declining leaves it open.
        var notify = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
            new ConfirmationRequest("exit_application_message", appSettings.AppName));
        if (notify)
        {
            await FinishDialog(new BoolDialogResponse(false));
        }
    }

    private void LearnMoreAction()
    {
        // The link target comes from app settings rather than being fixed in this class.
        browserManager.OpenUrl(appSettings.AboutLocalVaultUrl);
    }

    protected override async void CloseDialogAction()
    {
        await FinishDialog(new BoolDialogResponse(false));
    }

    protected override ValidationResult ValidateModel(IValidation validation)
    {
        // The validation argument is ignored. A non-empty backupError becomes one failure with an
        // empty property name, and anything else yields an empty result.
        if (!string.IsNullOrEmpty(backupError))
        {
            return new ValidationResult(new List<ValidationFailure>() { new ValidationFailure("", backupError) });
        }
        return new ValidationResult();
    }

    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        // Every property change re-evaluates command states before the change is allowed through.
        UpdateCommands();
        return MvxInpcInterceptionResult.AllowPropertyChange;
    }
}
