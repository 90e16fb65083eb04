/*
 * Runs a dialog that connects to a vault server and returns either an open connection or an MFA
 * token to the caller. A connect attempt first completes the previous attempt's cancellation
 * source. ConnectImpl then either runs an external MFA challenge on the existing connection, or
 * validates the form, opens a connection through the connection manager and finishes the dialog.
 * Form fields are loaded from the repository object when it is assigned and copied back into it
 * during validation, so that object carries the user's input to the connection. Every property
 * change re-evaluates command availability through the interception hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecureStrings;
using FluentValidation.Results;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

/// <summary>
/// SecretServerRepository must be assigned before validating, connecting or toggling auto-close
/// browser login, because those paths dereference it without a null check.
/// </summary>
public abstract class ConnectSecretServerDialogViewModel<TRequest> : DialogWithValidationViewModelBase<TRequest, SecretServerConnectDialogResponse>, IConnectSecretServerDialogViewModel
{
    private const string AlreadyLoggedInAspx = @"AlreadyLoggedIn.aspx";
    private const string PlatformAuth = @"auth";
    private static readonly string[] RedirectURLSuffixes = { @"app", @"dashboard.aspx", @"simplehome.aspx" };
    /// <summary>
    /// Compared against the server message after ToLowerInvariant, so this text must stay lower
    /// case to match.
    /// </summary>
    private const string DisabledDirectLoginError = @"not have permission to use this feature";
    private readonly ISecretServerConnectionManager connectionManager;
    protected readonly ILogger<ConnectSecretServerDialogViewModel<TRequest>> log;
    protected readonly IAppSettings appSettings;
    protected readonly IBrowserManager browserManager;
    protected SecretServerSecret MfaSecret;
    protected IVaultConnection localConnection;
    private bool connecting;
    private bool storeCredentials;
    private bool disableStoreCredentials;
    private SecretServerTwoFactorAuthType twoFactorAuthType;
    private SecretServerRepository secretServerRepository;
    private string username;
    private string domain;
    private string pinCode;
    private string ssName;
    private string ssUrl;
    private SecretServerAuthType authType;
    private SecureString securePassword;
    private bool isLaunchAutomatically;
    private bool isAutoCloseBrowserLogin;
    private string connectionError;
    private bool bypassCert;
    private VaultType? vaultType;
    private AppWaitState appWaitState;
    private bool isLearnMoreVisible;
    private string learnMoreUrl;
    /// <summary>
    /// Completed with a reason to abort a login that is still waiting. ConnectImpl replaces it for
    /// each attempt because a completed source cannot be reset.
    /// </summary>
    private TaskCompletionSource<CancelationReasonEnum> cancelLoginSource = new();

    public ConnectSecretServerDialogViewModel
    (
        IMvxNavigationService navigationService,
        ILocalization localization,
        IValidation validation,
        ISecretServerConnectionManager connectionManager,
        IAppWaitStateManager appWaitStateManager,
        ILogger<ConnectSecretServerDialogViewModel<TRequest>> log,
        IAppSettings appSettings,
        IBrowserManager browserManager
    )
        : base(navigationService, localization, validation, appWaitStateManager)
    {
        this.log = log;
        this.connectionManager = connectionManager;
        this.appSettings = appSettings;
        this.browserManager = browserManager;

        SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
        SetTokenCommand = new MvxCommand<SecretServerToken>(SetTokenAction);
        SetIdentityTokenCommand = new MvxCommand<PlatformToken>(SetIdentityTokenAction);
        ConnectCommand = new MvxCommand(ConnectAction, CanConnect);
        CancelCommand = new MvxCommand(CancelAction);
        RefreshExternalLoginCommand = new MvxCommand(RefreshExternalLoginAction);
        // The can-execute predicate is re-evaluated in UpdateCommands, so the command turns on
        // once LearnMoreUrl is set.
        OpenLearnMoreUrlCommand = new MvxCommand(OpenLearnMoreUrlAction, () => !string.IsNullOrWhiteSpace(LearnMoreUrl));
    }

    public string[] URLSuffixes
    {
        get { return RedirectURLSuffixes; }
    }

    public IMvxCommand CancelCommand { get; private set; }
    public IMvxCommand ConnectCommand { get; private set; }
    public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }
    public IMvxCommand RefreshExternalLoginCommand { get; private set; }
    public IMvxCommand<SecretServerToken> SetTokenCommand { get; private set; }
    public IMvxCommand<PlatformToken> SetIdentityTokenCommand { get; private set; }
    public IMvxCommand OpenLearnMoreUrlCommand { get; private set; }

    private bool CanConnect()
    {
        // Non-Local auth only requires that no attempt is running. Local auth also needs a
        // username, a non-blank password and, for PinCode two-factor, a pin. Example: Local,
        // username "a", password set, PinCode type and empty pin gives false.
        return !connecting && (authType != SecretServerAuthType.Local || !string.IsNullOrWhiteSpace(username) &&
                               !string.IsNullOrWhiteSpace(new NetworkCredential(string.Empty, securePassword).Password) &&
                               (twoFactorAuthType != SecretServerTwoFactorAuthType.PinCode || !string.IsNullOrEmpty(pinCode)));
    }

    protected async Task Connect()
    {
        // Only Local auth wraps the whole attempt in the busy state. Other auth types get busy
        // signals from the connection's OnBusyStarted and OnBusyEnded events.
        if (AuthType == SecretServerAuthType.Local)
        {
            BusyStart();
        }

        // Releases any login still awaiting the previous source, such as an external browser
        // login, before the new attempt starts.
        CancelLoginAction(CancelationReasonEnum.NewConnection);

        await ConnectImpl();

        if (AuthType == SecretServerAuthType.Local)
        {
            BusyEnd();
        }
    }

    private async Task ConnectImpl()
    {
        HasErrors = false;
        cancelLoginSource = new TaskCompletionSource<CancelationReasonEnum>();

        // MFA path: no form validation and no new connection. The existing localConnection runs
        // the challenge. A token finishes the dialog with Token set instead of Connection. A null
        // result leaves the dialog open.
        if (MfaSecret != null)
        {
            var token = await ChallengeMfaExternal(cancelLoginSource);
            if (token != null)
            {
                await FinishDialog(new SecretServerConnectDialogResponse
                {
                    Token = token,
                    Result = true
                });
            }

            return;
        }

        // ValidateModel copies the form fields into the repository here, so the connection below
        // sees the current input.
        ForseValidation();
        if (HasErrors)
        {
            return;
        }

        var connection = await ConnectToSecretServer(localConnection, cancelLoginSource);
        // Validates again so that any connectionError set during the attempt is surfaced as a
        // failure on Password.
        ForseValidation();

        if (!HasErrors && connection != null)
        {
            // An existing connection is kept. Only a newly created one is adopted.
            if (localConnection == null)
            {
                localConnection = connection;
            }

            UpdateAfterConnection(localConnection);
            ConnectionCompleted();
        }

        // Cleared after the second validation has shown it, so the next validation does not report
        // a stale error.
        connectionError = null;
    }

    /// <summary>
    /// Cancellation yields null silently. Any other failure also yields null but stores its message
    /// for the next validation to display.
    /// </summary>
    private async Task<PlatformToken> ChallengeMfaExternal(TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
    {
        try
        {
            return await localConnection.ChallengeMfaExternal(MfaSecret, cancelTaskCompletionSource);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
        catch (Exception ex)
        {
            connectionError = ex.Message;
            return null;
        }
    }

    private void OpenLearnMoreUrlAction()
    {
        this.browserManager.OpenUrl(LearnMoreUrl);
    }
    
    /// <summary>
    /// The command handler does not wait for the attempt, because it is async void.
    /// </summary>
    protected async void ConnectAction()
    {
        await Connect();
    }

    /// <summary>
    /// Returns true only when the server reports a known vault type. The type is then stored both
    /// in Type and in the repository. An HTTPS check failure, Unknown or an exception sets
    /// ErrorMessage and HasErrors and returns false.
    /// </summary>
    protected async Task<bool> GetVaultType()
    {
        if (appSettings.SSHttpsCheckEnabled && !CheckHttpsUrl())
        {
            ErrorMessage = localization.GetValidationText("SecretServer_HttpsError");
            Type = null;
            HasErrors = true;
            Connecting = false;
            return false;
        }

        try
        {
            // Connecting stays true during the network call, so CanConnect disables the Connect
            // command meanwhile.
            Connecting = true;
            var type = await connectionManager.GetVaultType(SSUrl);
            Connecting = false;
            if (type == VaultType.Unknown)
            {
                ErrorMessage = "Unsupported vault url.";
                Type = null;
                HasErrors = true;
                Connecting = false;
                return false;
            }

            HasErrors = false;
            Type = type;
            SecretServerRepository.VaultType = Type.Value;
            return true;
        }
        catch (Exception e)
        {
            ErrorMessage = e.Message;
            Connecting = false;
            HasErrors = true;
            return false;
        }
    }

    protected void AddHttpsSchema()
    {
        if (!SSUrl.StartsWith(Uri.UriSchemeHttp) && !SSUrl.StartsWith(Uri.UriSchemeHttps))
        {
            SSUrl = Uri.UriSchemeHttps + @"://" + SSUrl;
        }
    }

    protected bool CheckHttpsUrl()
    {
        // A relative, malformed or null URL makes the Uri constructor throw, which is reported as
        // false.
        try
        {
            // ReSharper disable once PossibleNullReferenceException
            return new Uri(SSUrl).Scheme == Uri.UriSchemeHttps;
        }
        catch
        {
            return false;
        }
    }
    
    /// <summary>
    /// Cancels the pending login with the Refresh reason and retries. Unlike Connect, it does not
    /// wrap the attempt in BusyStart/BusyEnd for Local auth.
    /// </summary>
    private async void RefreshExternalLoginAction()
    {
        CancelLoginAction(CancelationReasonEnum.Refresh);

        await ConnectImpl();
    }

    protected SecretServerRepository SecretServerRepository
    {
        get
        {
            return secretServerRepository;
        }
        // Writes most backing fields directly, so those fields raise no change notifications. Only
        // SecurePassword and DisableStoreCredentials go through notifying setters. The value must
        // not be null.
        set
        {
            secretServerRepository = value;
            ssUrl = secretServerRepository.Url;
            ssName = secretServerRepository.Name;
            domain = secretServerRepository.Domain;
            pinCode = secretServerRepository.PinCode;
            authType = secretServerRepository.AuthType;
            username = secretServerRepository.UserName;
            SecurePassword = secretServerRepository.Password?.ToSecureString();
            isLaunchAutomatically = secretServerRepository.IsAutoload;
            twoFactorAuthType = secretServerRepository.TwoFactorAuthType;
            storeCredentials = secretServerRepository.StoreCredentialsInLocalStorage;
            vaultType = secretServerRepository.VaultType;
            // Saving is disabled outside SecretServer mode, or when the repository's settings
            // forbid it. Null settings leave saving allowed in SecretServer mode.
            DisableStoreCredentials = appSettings.ApplicationMode != ApplicationMode.SecretServer || (secretServerRepository.ConnectionManagerSettings != null && !secretServerRepository.ConnectionManagerSettings.AllowSavingSecretServerCredentials);
        }
    }

    public string LearnMoreUrl
    {
        get => learnMoreUrl;
        set
        {
            learnMoreUrl = value;
            RaisePropertyChanged(@"LearnMoreUrl");
        }
    }

    public bool IsLearnMoreVisible
    {
        get => isLearnMoreVisible;
        set
        {
            isLearnMoreVisible = value;
            RaisePropertyChanged(@"IsLearnMoreVisible");
        }
    }
    
    public bool IsPlatformLogin => Type == VaultType.Platform;
    
    /// <summary>
    /// Default completion returns the connection. Subclasses may override it to finish differently.
    /// </summary>
    protected virtual async void ConnectionCompleted()
    {
        await FinishDialog(new SecretServerConnectDialogResponse
        {
            Connection = localConnection,
            Result = true
        });
    }

    /// <summary>
    /// Returns the connection only when the connection's own ConnectToSecretServer returns true.
    /// Otherwise the result is null. The connection is closed, except after a refresh cancellation,
    /// where it is left open but still not returned.
    /// </summary>
    private async Task<IVaultConnection> ConnectToSecretServer(IVaultConnection connection, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
    {
        var isSilentExit = false;
        var isSessionDurationExit = false;

        try
        {
            if (connection == null)
            {
                connection = await connectionManager.CreateConnection(secretServerRepository);
            }

            // Forwards the connection's busy signals to this dialog's busy state while the login
            // runs.
            connection.OnBusyStarted += Connection_OnBusyStarted;
            connection.OnBusyEnded += Connection_OnBusyEnded;

            // Because of ConfigureAwait(false), the rest of this method, including BusyEnd and the
            // property setters it calls, may continue off the original synchronization context.
            isSilentExit = await connection.ConnectToSecretServer(secretServerRepository, cancelTaskCompletionSource).ConfigureAwait(false);
            connection.OnBusyStarted -= Connection_OnBusyStarted;
            connection.OnBusyEnded -= Connection_OnBusyEnded;
        }
        catch (SecretServerLicenseException ex)
        {
            connectionError = string.Format(this.localization.GetValidationText("SecretServer_LicenseError"), this.appSettings.AppName, ex.ExpirationDate);
        }
        catch (SecretServerVersionException ex)
        {
            connectionError = string.Format(this.localization.GetValidationText("SecretServer_VersionError"), ex.Message);
        }
        catch (ConnectionErrorFromServerException ex)
        {
            // Example: a server message containing "...NOT HAVE PERMISSION TO USE THIS FEATURE..."
            // matches after lower-casing. It shows the localized error and a help link, and
            // UpdateCommands enables the open-link command.
            if (ex.Message.ToLowerInvariant().Contains(DisabledDirectLoginError))
            {
                this.connectionError = this.localization.GetValidationText("SecretServer_DirectLoginDisabledError");
                this.IsLearnMoreVisible = true;
                this.LearnMoreUrl = "https://docs.vendor.example/online-help/connection-manager/ts/authentication-issues.htm?Highlight=API%20authentication";
                UpdateCommands();
            }
            else
            {
                this.connectionError = ex.Message;
            }
        }
        catch (OperationCanceledByRefreshException)
        {
            // Flags a refresh cancellation so the connection below is nulled but not closed.
            isSessionDurationExit = true;
        }
        catch(OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            log.LogError(ex, "Failed to connect to SS");
            connectionError = string.Concat("Connection to ", SecretServerRepository?.Url, " failed reason: ", ex.Message);
        }
        finally
        {
            // Runs on every outcome. BusyEnd can be repeated harmlessly because it disposes the
            // wait state once and then nulls it.
            BusyEnd();
        }

        // Outcomes: true result returns the connection. False result or a caught error closes it
        // and returns null. A refresh cancellation returns null without closing.
        if (!isSilentExit && connection != null)
        {
            if (!isSessionDurationExit)
            {
                connection.Close();
            }

            connection = null;
        }

        return connection;
    }

    private void Connection_OnBusyEnded(object sender, EventArgs e)
    {
        BusyEnd();
    }

    private void Connection_OnBusyStarted(object sender, EventArgs e)
    {
        BusyStart();
    }

    /// <summary>
    /// Creates the app wait state only once. Later calls just set Connecting and refresh commands.
    /// </summary>
    private async void BusyStart()
    {
        Connecting = true;
        UpdateCommands();
        if (appWaitState == null)
        {
            appWaitState = await AppWaitState.CreateWaitState(appWaitStateManager);
        }
    }

    private void BusyEnd()
    {
        Connecting = false;
        UpdateCommands();
        if (appWaitState != null)
        {
            appWaitState.Dispose();
            appWaitState = null;
        }
    }

    protected virtual void UpdateAfterConnection(IVaultConnection connection)
    {
        // Reads the settings from the live connection, without a null check, rather than from the
        // repository.
        DisableStoreCredentials = appSettings.ApplicationMode != ApplicationMode.SecretServer || !connection.ConnectionManagerSettings.AllowSavingSecretServerCredentials;
        // Example: StoreCredentials true with saving disabled becomes true & false = false. The
        // setter then also clears IsLaunchAutomatically.
        StoreCredentials &= !disableStoreCredentials;
    }

    /// <summary>
    /// Stores the token on the repository and starts a connect attempt without awaiting it.
    /// </summary>
    private void SetTokenAction(SecretServerToken token)
    {
        secretServerRepository.Token = token;
        Connect();
    }

    private void SetIdentityTokenAction(PlatformToken token)
    {
        secretServerRepository.PlatformToken = token;
        Connect();
    }
    
    protected void CancelLoginAction(CancelationReasonEnum reason)
    {
        // Completing a source twice would throw, so an already completed source is left as is.
        // SetResult is the only way this class completes it.
        if (cancelLoginSource.Task.Status != TaskStatus.RanToCompletion)
        {
            cancelLoginSource.SetResult(reason);
        }
    }

    /// <summary>
    /// Aborts any pending login, then closes the dialog with Result false.
    /// </summary>
    private async void CancelAction()
    {
        CancelLoginAction(CancelationReasonEnum.Cancel);
        await FinishDialog(new SecretServerConnectDialogResponse { Result = false });
    }

    private void SetPasswordAction(SecureString securePassword)
    {
        SecurePassword = securePassword;
    }

    public bool IsLaunchAutomatically
    {
        get
        {
            return isLaunchAutomatically;
        }
        set
        {
            isLaunchAutomatically = value;
            RaisePropertyChanged(@"IsLaunchAutomatically");
        }
    }

    public string SSName
    {
        get
        {
            return ssName;
        }
        set
        {
            ssName = value;
            RaisePropertyChanged(@"SSName");
        }
    }

    public string SSUrl
    {
        get
        {
            return ssUrl;
        }
        set
        {
            // Strips leading and trailing whitespace. A null value throws.
            ssUrl = value.TrimEnd().TrimStart();
            RaisePropertyChanged(@"SSUrl");
        }
    }

    protected string AlreadyLoggedInUrl => SSUrl.TrimEnd('/') + @"/" + AlreadyLoggedInAspx;

    protected string PlatformAuthUrl => SSUrl + @"/" + PlatformAuth;

    /// <summary>
    /// A null or non-Platform Type selects the AlreadyLoggedIn page.
    /// </summary>
    public string LoginUrl => Type != VaultType.Platform ? AlreadyLoggedInUrl : PlatformAuthUrl;

    public bool IsAutoCloseBrowserLogin
    {
        get
        {
            return isAutoCloseBrowserLogin;
        }
        set
        {
            isAutoCloseBrowserLogin = value;
            RaisePropertyChanged(@"IsAutoCloseBrowserLogin");
            // Also sets the repository's LoginPage path, which depends on whether the browser
            // closes automatically.
            SecretServerRepository.LoginPage = isAutoCloseBrowserLogin ? "/app/#/launchers/connection-manager-launch" : "/app/#/launchers/connection-manager?launch=true";
        }
    }

    public SecretServerAuthType AuthType
    {
        get
        {
            return authType;
        }
        set
        {
            authType = value;
            // Any non-Local auth type turns automatic launch off.
            if (authType != SecretServerAuthType.Local)
            {
                IsLaunchAutomatically = false;
            }

            RaisePropertyChanged(@"AuthType");
        }
    }

    public bool Connecting
    {
        get
        {
            return connecting;
        }
        set
        {
            connecting = value;
            RaisePropertyChanged(@"Connecting");
        }
    }

    public string Domain
    {
        get
        {
            return domain;
        }
        set
        {
            domain = value;
            RaisePropertyChanged(@"Domain");
        }
    }

    public string Username
    {
        get
        {
            return username;
        }
        set
        {
            username = value;
            RaisePropertyChanged(@"Username");
        }
    }

    public string Password
    {
        // Always returns empty, so the plaintext is never read back through the binding. Setting
        // it converts the text into SecurePassword.
        get
        {
            return @"";
        }
        set
        {
            SecurePassword = value.ToSecureString();
        }
    }

    public SecureString SecurePassword
    {
        get
        {
            return securePassword;
        }
        set
        {
            securePassword = value;
            // Raises "Password", because bindings observe the plaintext property name.
            RaisePropertyChanged(@"Password");
        }
    }

    public SecretServerTwoFactorAuthType TwoFactorAuthType
    {
        get
        {
            return twoFactorAuthType;
        }
        set
        {
            twoFactorAuthType = value;
            RaisePropertyChanged(@"TwoFactorAuthType");
        }
    }

    public string PinCode
    {
        get
        {
            return pinCode;
        }
        set
        {
            pinCode = value;
            RaisePropertyChanged(@"PinCode");
        }
    }

    public bool StoreCredentials
    {
        get
        {
            return storeCredentials;
        }
        set
        {
            storeCredentials = value;
            // Turning off credential storage also turns off automatic launch.
            if (!storeCredentials)
            {
                IsLaunchAutomatically = false;
            }

            RaisePropertyChanged(@"StoreCredentials");
        }
    }

    public bool DisableStoreCredentials
    {
        get
        {
            return disableStoreCredentials;
        }
        set
        {
            disableStoreCredentials = value;
            RaisePropertyChanged(@"DisableStoreCredentials");
        }
    }

    public bool BypassCert
    {
        get
        {
            return bypassCert;
        }
        set
        {
            bypassCert = value;
            RaisePropertyChanged(@"BypassCert");
        }
    }

    public VaultType? Type
    {
        get
        {
            return vaultType;
        }
        set
        {
            vaultType = value;
            RaisePropertyChanged(@"Type");
            // IsExternalBrowserCorrectVersion is derived from Type, so it is notified alongside
            // it.
            RaisePropertyChanged(@"IsExternalBrowserCorrectVersion");
        }
    }

    public bool IsExternalBrowserCorrectVersion
    {
        get
        {
            // An unknown (null) type counts as correct. Otherwise only Platform and
            // SecretServerCloud pass.
            if (!Type.HasValue)
            {
                return true;
            }

            return Type == VaultType.Platform || Type == VaultType.SecretServerCloud;
        }
    }

    /// <summary>
    /// Copies the form fields into the repository before validating it. A pending connectionError
    /// is reported only when the model is otherwise valid, and it is attached to Password.
    /// </summary>
    protected override ValidationResult ValidateModel(IValidation validation)
    {
        secretServerRepository.Name = SSName;
        secretServerRepository.Domain = Domain;
        secretServerRepository.PinCode = PinCode;
        secretServerRepository.AuthType = AuthType;
        secretServerRepository.UserName = Username;
        secretServerRepository.TwoFactorAuthType = TwoFactorAuthType;
        secretServerRepository.StoreCredentialsInLocalStorage = StoreCredentials;
        // The password is written back converted with ToSecStr, so the repository holds the value
        // currently in the form.
        secretServerRepository.Password = SecurePassword.ToSecStr();
        secretServerRepository.IsAutoload = IsLaunchAutomatically;

        var result = validation.Validate(secretServerRepository);

        if (result.IsValid && !string.IsNullOrEmpty(connectionError))
        {
            result = new ValidationResult(new List<ValidationFailure>
            {
                new ValidationFailure(nameof(Password), connectionError)
            });
        }

        return result;
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();
        ConnectCommand.RaiseCanExecuteChanged();
        OpenLearnMoreUrlCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Every property change refreshes command availability. The notification still goes out
    /// because NotIntercepted is returned.
    /// </summary>
    protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
    {
        UpdateCommands();
        return MvxInpcInterceptionResult.NotIntercepted;
    }

    /// <summary>
    /// Closing the dialog goes through the same path as Cancel, so any pending login is aborted and
    /// Result is false.
    /// </summary>
    protected override void CloseDialogAction()
    {
        CancelAction();
    }
}
