/*
 * Collects a password and its confirmation, then either creates a new encrypted local storage in
 * the chosen folder or switches the existing storage to encrypted, and afterwards imports a backup
 * file if one exists. Password values arrive through the two set-password commands. Each property
 * change refreshes the commands, so CanCreate is re-checked. CreateStorageAction validates, runs
 * the storage work inside a wait state, and keeps any failure in createError so that the next
 * validation pass reports it. Every close path goes through FinishDialog, which unsubscribes from
 * sign-in-cancel messages.
 */
#nullable enable
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.Validation.Rules;
using Dratanor.ConnectionManager.LocalStorage;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class CreateStorageDialogViewModel : DialogWithValidationViewModelBase<bool, BoolDialogResponse>
{
    private const string LocalRepositoryNameKey = "LocalRepositoryName";

    /// <summary>
    /// Kept for the dialog's lifetime so FinishDialog can unsubscribe with it.
    /// </summary>
    private readonly MvxSubscriptionToken signinCanceledMessageToken;

    private SecureString? securePassword;
    private SecureString? secureConfirmPassword;

    private IExportImportLocalStorage exportImportLocalStorage;

    private string dataFolder;
    private string backupFile;
    /// <summary>
    /// Set when creation or import fails and turned into a validation failure by ValidateModel.
    /// CreateStorageAction resets it to null after its second validation pass.
    /// </summary>
    private string? createError = null;
    private readonly ILocalStorageFacade localStorage;
    /// <summary>
    /// One instance is reused: ValidateModel copies the current password values into it before each
    /// validation.
    /// </summary>
    private LocalStoragePassword storagePassword;
    private IAppSettings appSettings;
    private IMvxMessenger messenger;
    private IMapper mapper;
    private readonly ILogger<CreateStorageDialogViewModel> log;

    public CreateStorageDialogViewModel(IMvxNavigationService navigationService, ILocalStorageFacade localStorage, ILocalization localization, IMvxMessenger messenger, IValidation validation, IAppWaitStateManager appWaitStateManager, IAppSettings appSettings, IMapper mapper, IExportImportLocalStorage exportImportLocalStorage, ILogger<CreateStorageDialogViewModel> log) : base(navigationService, localization, validation, appWaitStateManager)
    {
        signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);

        SetConfirmPasswordCommand = new MvxCommand<SecureString>(SetConfirmPasswordAction);
        CreateStorageCommand = new MvxCommand(CreateStorageAction, CanCreate);
        SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
        CancelCommand = new MvxCommand(CancelAction);

        this.log = log;
        this.mapper = mapper;
        this.messenger = messenger;
        this.appSettings = appSettings;
        this.localStorage = localStorage;
        dataFolder = appSettings.AppDataFolder;
        storagePassword = new LocalStoragePassword();
        this.exportImportLocalStorage = exportImportLocalStorage;
        // False only in TransformToOld mode, where CreateStorageAction converts the existing
        // storage instead of creating one in dataFolder.
        CreateNew = appSettings.ApplicationMode != ApplicationMode.TransformToOld;
        // In Initial mode there is no cancel button, so CancelAction asks the user to confirm
        // exiting the application.
        HasCancelButton = appSettings.ApplicationMode != ApplicationMode.Initial;

        // When this branch is skipped, backupFile stays null and File.Exists returns false for it,
        // so no backup is imported.
        if (appSettings.UseAltSelectAppModeUi)
        {
            backupFile = Path.Combine(dataFolder, appSettings.BackupFileName);
            // Going through the setter also writes the backupFile field, so a missing file leaves
            // "" there and the import step is skipped.
            BackupFile = File.Exists(backupFile) ? backupFile : "";
        }
    }
    public bool CreateNew { get; private set; }
    public bool HasCancelButton { get; private set; }
    public bool EditableFolderPath { get; private set; }
    public IMvxCommand CancelCommand { get; private set; }
    public IMvxCommand CreateStorageCommand { get; private set; }
    public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }
    public IMvxCommand<SecureString> SetConfirmPasswordCommand { get; private set; }
    public string DataFolder
    {
        get => dataFolder;
        set
        {
            dataFolder = value;
            RaisePropertyChanged();
        }
    }
    public string BackupFile
    {
        get => backupFile;
        set
        {
            backupFile = value;
            RaisePropertyChanged();
        }
    }
    private SecureString? SecurePassword
    {
        get => securePassword;
        set
        {
            securePassword = value;
            RaisePropertyChanged();
        }
    }
    private SecureString? SecureConfirmPassword
    {
        get => secureConfirmPassword;
        set
        {
            secureConfirmPassword = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// The request value only decides whether the folder path may be edited.
    /// </summary>
    public override void Prepare(bool request)
    {
        base.Prepare(request);
        EditableFolderPath = request;
    }
    /// <summary>
    /// Unsubscribing first means a later sign-in-cancel message no longer reaches a dialog that has
    /// already closed.
    /// </summary>
    protected async override Task FinishDialog(BoolDialogResponse response)
    {
        messenger.Unsubscribe<SigninCanceledMessage>(signinCanceledMessageToken);
        await base.FinishDialog(response);
    }
    /// <summary>
    /// Checks only that both values are non-empty. Matching and password rules are left to the
    /// validator in ValidateModel.
    /// </summary>
    private bool CanCreate()
    {
        return SecurePassword != null && SecurePassword.Length > 0 && SecureConfirmPassword != null && SecureConfirmPassword.Length > 0;
    }
    private void SetPasswordAction(SecureString? securePassword)
    {
        SecurePassword = securePassword;
    }
    private void SetConfirmPasswordAction(SecureString? secureConfirmPassword)
    {
        SecureConfirmPassword = secureConfirmPassword;
    }
    /// <summary>
    /// Validates twice: first the passwords alone, then again after the storage work, so an error
    /// recorded in createError blocks closing and is shown to the user.
    /// </summary>
    private async void CreateStorageAction()
    {
        ForseValidation();
        if (!HasErrors)
        {
            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                try
                {
                    if (CreateNew)
                    {
                        log.LogDebug("CreateStorageAction: creating new encrypted storage, dataFolder={DataFolder}", dataFolder);
                        // The assignment inside the argument stores the chosen folder in the app
                        // settings before the storage is created there.
                        await localStorage.CreateEncrypted(appSettings.AppDataFolder = dataFolder, SecurePassword, TextSource.GetText(LocalRepositoryNameKey));
                        log.LogDebug("CreateStorageAction: encrypted storage created successfully");
                    }
                    else
                    {
                        log.LogDebug("CreateStorageAction: switching to encrypted storage");
                        await localStorage.SwitchToEncrypted(SecurePassword, TextSource.GetText(LocalRepositoryNameKey));
                        log.LogDebug("CreateStorageAction: switched to encrypted storage successfully");
                    }
#pragma warning restore CS0618
                }
                catch (Exception e)
                {
                    log.LogError(e, "CreateStorageAction: failed to {Action} local storage. Exception type: {ExceptionType}, Message: {Message}, StackTrace: {StackTrace}", CreateNew ? "create" : "transform", e.GetType().FullName, e.Message, e.StackTrace);
                    if (e.InnerException != null)
                    {
                        log.LogError(e.InnerException, "CreateStorageAction: inner exception type: {InnerExceptionType}, message: {InnerMessage}",
                            e.InnerException.GetType().FullName, e.InnerException.Message);
                    }
                    // The error is recorded instead of rethrown, so the backup import below still
                    // runs and the dialog stays open.
                    createError = localization.GetErrorMessageText(CreateNew ? "local_storage_creation_failed" : "local_storage_transformation_failed");
                }
                // This runs whether or not creation succeeded. A failure here overwrites any
                // creation error with the backup message.
                if (File.Exists(backupFile))
                    try
                    {
                        log.LogDebug("CreateStorageAction: importing backup from {BackupFile}", backupFile);
                        var result = await exportImportLocalStorage.Import(backupFile, null, null);
#pragma warning restore CS0618
                        // Listeners are notified only when at least one record was converted.
                        if (result.SuccessConvertedRecordsCount > 0)
                        {
                            log.LogDebug("CreateStorageAction: backup imported successfully, {Count} records", result.SuccessConvertedRecordsCount);
                            var message = new ImportCompletedMessage(this, result.Entities.FirstOrDefault().SecretRepositoryId, null, result.Entities);
                            messenger.Publish(message, false);
                        }
                    }
                    catch (Exception e)
                    {
                        log.LogError(e, "CreateStorageAction: failed to import backup from {BackupFile}", backupFile);
                        createError = localization.GetErrorMessageText("backup_failed");
                    }
            }
            // If createError is set and the passwords are valid, this pass yields that single
            // error, so FinishDialog is skipped.
            ForseValidation();
            if (!HasErrors)
            {
                await FinishDialog(new BoolDialogResponse(true));
            }
            // Cleared so the next attempt starts with only the password rules. The errors already
            // shown stay until the next validation.
            createError = null;
        }
        // Runs on every path, including when the first validation failed, so the command state
        // matches the current errors.
        UpdateCommands();
    }
    private async void CancelAction()
    {
        // With a cancel button the dialog closes at once. Otherwise a confirmation dialog is shown
        // and its response is cast to bool, and only true closes the dialog.
        var notificationResponse = HasCancelButton || (bool)await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("exit_application_message", appSettings.AppName, null, null));
        if (notificationResponse)
        {
            await FinishDialog(new BoolDialogResponse(false));
        }
    }

    private async void SigninCanceledAction(SigninCanceledMessage obj)
    {
        await FinishDialog(new BoolDialogResponse(false));
    }
    /// <summary>
    /// Example: the passwords match and pass the rules, and createError holds the creation-failed
    /// text. The result is then replaced by one failure with an empty property name. If the
    /// passwords fail, their own errors are returned and createError is not shown.
    /// </summary>
    protected override FluentValidation.Results.ValidationResult ValidateModel(IValidation validation)
    {
        storagePassword.Password = SecurePassword;
        storagePassword.ConfirmPassword = SecureConfirmPassword;

        var result = validation.Validate(storagePassword);
        if (result.IsValid && !string.IsNullOrEmpty(createError))
        {
            result = new FluentValidation.Results.ValidationResult(new System.Collections.Generic.List<FluentValidation.Results.ValidationFailure>() { new("", createError) });
        }
        return result;
    }
    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        CreateStorageCommand.RaiseCanExecuteChanged();
    }
    /// <summary>
    /// Every property change refreshes the commands. NotIntercepted lets the change notification
    /// still be raised.
    /// </summary>
    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        UpdateCommands();
        return MvxInpcInterceptionResult.NotIntercepted;
    }

    /// <summary>
    /// Closing from the dialog frame answers false, like cancelling, but without the exit
    /// confirmation.
    /// </summary>
    protected override async void CloseDialogAction()
    {
        await FinishDialog(new BoolDialogResponse(false));
    }
}
