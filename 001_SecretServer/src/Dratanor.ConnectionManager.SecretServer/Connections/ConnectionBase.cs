/*
 * Connects a vault entry to a Secret Server instance and keeps that connection alive, while
 * derived classes supply token creation, token refresh and MFA challenges. ConnectToSecretServer
 * gets a token through those hooks and stores it on the client. It then loads the current user,
 * the server version and licence, the API feature flags and the server-side settings, and finally
 * swaps Repository for a copy with the secrets removed. Reconnect picks silent refresh, stored
 * credentials or interactive login through the connection manager, runs one reconnect at a time
 * under SyncReconnect, and publishes a disconnected message when it fails. State moves through
 * Connecting to Connected or Disconnected, and Close sets it to Disposed.
 */
using AutoMapper;

using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Clients;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Messages;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Microsoft.Extensions.Logging;

using MvvmCross.Plugin.Messenger;

using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer.Connections
{
    /// <summary>
    /// T is used only as the logger category of log and as the type argument of BusyHelper.
    /// </summary>
    internal abstract class ConnectionBase<T> : ISecretServerConnectionInternal, IVaultConnection
    {
        /// <summary>
        /// Single-slot gate: Reconnect holds it for its whole body, and WaitSyncReconnect takes it
        /// and releases it at once, so callers wait until any reconnect in progress has finished.
        /// </summary>
        protected readonly SemaphoreSlim SyncReconnect = new SemaphoreSlim(1, 1);
        protected readonly IMapper mapper;

        protected ILogger<T> log = null;
        protected IBrowserManager browserManager = null;
        /// <summary>
        /// True only when the AutoReauthenticate setting is exactly "1". When true, a failed token
        /// refresh in Reconnect locks the repository and disconnects instead of falling back to
        /// stored or interactive login.
        /// </summary>
        protected bool showTokenExpirationWarning;
        protected int tokenExpirationWarningDelay;
        protected readonly IMvxMessenger messenger = null;
        private readonly ITlsValidatonManager tlsValidatonManager;

        private volatile bool isPublished = false;
        private volatile bool isReconnecting = false;
        /// <summary>
        /// Reset at the start of each locked reconnect and set by ProcessInteractiveReconnect. It
        /// stops the credential-policy check in Reconnect from prompting a second time in the same
        /// round.
        /// </summary>
        private bool interactiveConnectWasUsed = false;
        /// <summary>
        /// Keeps a RequestNetworkErrorException apart from other failures, so Reconnect can stay
        /// Connected and schedule a retry instead of asking the user to log in.
        /// </summary>
        protected enum RefreshReconnectOutcome { Success, TransientNetworkError, Failed }

        private ISecretServerConnectionManager secretServerConnectionManager = null;

        private readonly ISecretServerConnectAssistance secretServerConnectAssistance;

        protected ISecretServerClient secretServerClient;

        protected Uri url;

        public IAppSettings appSettings;

        public event EventHandler<EventArgs> OnBusyStarted;

        public event EventHandler<EventArgs> OnBusyEnded;

        /// <summary>
        /// Raises OnBusyStarted when constructed and OnBusyEnded on Dispose, so a using block marks
        /// a busy period and the end event fires even when the body throws.
        /// </summary>
        protected class BusyHelper<T1> : IDisposable
        {
            private ConnectionBase<T1> connection;

            public BusyHelper(ConnectionBase<T1> connection)
            {
                connection.RaiseBusyStarted();
                this.connection = connection;
            }

            public void Dispose()
            {
                connection.RaiseOnBusyEnded();
            }
        }

        #region abstract methods

        /// <summary>
        /// Sends a request for the specified SecretId, which will return a 403 exception,
        /// which triggers the 2FA flow that will come back the correct challenge data "MFAData"
        /// which can be in response to if it uses email, text, Authy, or RSA.
        /// Once MFAData is passed back, determine the correct type to create, and call Select2FAMechanism
        /// to reveal the secret, or throw an exception if the number of reattempts has been exceeded 
        /// </summary>
        /// <param name="secret"></param>
        public abstract Task ChallengeMfaSecret(SecretServerSecret secret);

        /// <summary>
        /// This method uses PAS Tenant to create a transaction id and sends a request to a 3rd party
        /// If cancellation happens for the transaction id created, then call 3rd party cancellation
        /// </summary>
        public abstract Task<PlatformToken> ChallengeMfaExternal(SecretServerSecret secret,
            TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource);

        #endregion abstract methods

        #region protected abstract methods

        /// <summary>
        /// Used only when useRefreshToken is true and RefreshToken is non-empty. Returning null
        /// makes ConnectToSecretServerImpl return false without changing the token or Repository.
        /// </summary>
        protected abstract Task<TokenResponse> RefreshTokenOnServer(SecretServerRepository secretServerRepository,
            TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource);

        /// <summary>
        /// Default token path, used for a first connect and for stored-credential reconnects. A
        /// null result counts as a failed connect.
        /// </summary>
        protected abstract Task<TokenResponse> CreateAccessToken(SecretServerRepository secretServerRepositor,
            TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource);

        #endregion protected abstract methods

        #region constructor
        /// <summary>
        /// appSettings is dereferenced here, so it must not be null. Both token settings are read
        /// only once, so later changes to appSettings do not affect this instance.
        /// </summary>
        protected ConnectionBase(
            ISecretServerConnectionManager secretServerConnectionManager,
            IMapper mapper,
            IBrowserManager browserManager,
            IMvxMessenger messenger,
            ISecretServerConnectAssistance secretServerConnectAssistance,
            IAppSettings appSettings)
        {
            State = ConnectionStateEnum.Disconnected;
            this.mapper = mapper;
            this.secretServerConnectionManager = secretServerConnectionManager;
            this.browserManager = browserManager;
            this.messenger = messenger;
            this.secretServerConnectAssistance = secretServerConnectAssistance;
            this.showTokenExpirationWarning = appSettings.AutoReauthenticate == "1";
            this.tokenExpirationWarningDelay = appSettings.TokenExpirationWarningDelay;
            this.appSettings = appSettings;
        }

        #endregion

        #region IVaultConnection implementation
        /// <summary>
        /// Stores only the URL, which is used in log messages, and the HTTPS-error flag; it opens
        /// no connection.
        /// </summary>
        public virtual void Init(Uri url, bool bypassHttpsErrors)
        {
            BypassHttpsErrors = bypassHttpsErrors;
            this.url = url;
        }
        #endregion

        #region ISecretServerConnection implementation

        public ConnectionStateEnum State { get; protected set; }

        public ConnectionManagerSettings ConnectionManagerSettings { get; set; }

        public SecretServerRepository Repository { get; set; }

        public string RefreshToken { get; set; }

        public bool BypassHttpsErrors { get; set; }

        public DateTime? TokenExpiresOn { get; set; }

        /// <summary>
        /// Both values are set only by SetAccessToken. The expiry is TokenCreatedOn plus
        /// TokenExpiresIn seconds: a token created at 10:00:00 with expires_in 1200 expires at
        /// 10:20:00, as the connect log reports.
        /// </summary>
        public long TokenExpiresIn { get; private set; }
        public DateTime TokenCreatedOn { get; private set; }
        public SecretUser User { get; set; }
        public bool UsedStoredCredentials { get; set; }

        /// <summary>
        /// Is the current connection version support secret state method
        /// </summary>
        public bool IsSecretStateMethodAllowed { get; set; }

        /// <summary>
        ///  Current connection supports new secret edit
        /// </summary>
        public bool? IsSupportNewEditSecretUrl { get; set; }

        public ISecretServerClient SecretServerClient => secretServerClient;

        public async Task Reconnect(bool isNetworkFailure)
        {
            // Set before waiting on the lock, so the Connecting state shows even while another
            // reconnect still holds SyncReconnect.
            State = ConnectionStateEnum.Сonnecting;

            log.LogDebug("Start reconnecting to secretserver url = {url}", url);
            var silentReconnectSuccessful = false;
            var reconnectLockTaken = false;
            try
            {
                // Если у пользователя не хранились пароли в кеше ConnectionManager
                // Попытаемся соединиться на Агенте, если Агент установлен
                if (isNetworkFailure)
                {
                    // Runs outside the lock, so it can overlap another reconnect. Its result only
                    // decides whether interactive login is skipped on the network-failure path.
                    silentReconnectSuccessful = await secretServerConnectAssistance.ProcessNetworkFailure(this, Repository).ConfigureAwait(false);
                }

                // The flag lets finally release only a lock that was actually taken; an exception
                // from ProcessNetworkFailure happens before the lock is acquired.
                await SyncReconnect.WaitAsync();
                reconnectLockTaken = true;
                // Kept locally because ConnectToSecretServerImpl replaces Repository with a mapped
                // copy; the later steps keep using the object that was current when the reconnect
                // began.
                var repository = Repository;

                interactiveConnectWasUsed = false;

                var success = false;

                if (isNetworkFailure)
                {
                    if (!silentReconnectSuccessful)
                    {
                        await ProcessInteractiveReconnect(repository).ConfigureAwait(false);
                    }
                }
                else
                {
                    // Starts at Failed, so without a refresh token the code goes straight to the
                    // lock, stored-credential or interactive branches.
                    var outcome = RefreshReconnectOutcome.Failed;

                    // Якщо є refresh token — спробуємо мовчки поновити сесію.
                    if (!string.IsNullOrEmpty(RefreshToken))
                    {
                        outcome = await ProcessReconnectUsingRefreshToken(repository).ConfigureAwait(false);
                        success = outcome == RefreshReconnectOutcome.Success;
                    }

                    if (!success)
                    {
                        // Network timeout mid-call — refresh may still be valid.
                        // Stay "Connected" so the list/switcher stays usable; a retry of the
                        // token refresh is scheduled instead of re-prompting login.
                        if (outcome == RefreshReconnectOutcome.TransientNetworkError)
                        {
                            log.LogDebug("Refresh failed due to transient network error, keeping repository {url} connected (lock icon suppressed, retry scheduled)", url);

                            // This branch returns before the settings update and the
                            // credential-policy check; finally still releases the lock.
                            Repository.IsLocked = false;
                            Repository.IsUnlocking = false;

                            State = ConnectionStateEnum.Connected;

                            ScheduleTokenRefreshRetry();

                            return;
                        }

                        // Returns without throwing: the repository is left locked and
                        // Disconnected, and the user unlocks it later from the lock icon.
                        if (showTokenExpirationWarning)
                        {
                            // показуємо користувачеві іконку lock
                            Repository.IsLocked = true;
                            var msg = new RepositoryDisconnectedMessage(this, Repository.Id);
                            messenger.Publish(msg);

                            State = ConnectionStateEnum.Disconnected;

                            return;
                        }

                        // Чистый SSO-репозиторий (без сохранённого логина/пароля), токен не обновился —
                        // переходим к полной интерактивной авторизации, чтобы вернуть пользователя в приложение.
                        if (repository.NeedInteractivity())
                        {
                            await ProcessInteractiveReconnect(repository).ConfigureAwait(false);
                        }
                        else
                        {
                            // Set before the attempt so the policy check below can force an
                            // interactive login when the server forbids saved credentials.
                            UsedStoredCredentials = true;
                            await ProcessReconnect(repository).ConfigureAwait(false);
                        }
                    }
                }

                // When the server settings forbid saved credentials, stored ones were used, and no
                // interactive login happened this round, the user must log in interactively.
                // ConnectionManagerSettings is read here, so it must already be set.
                if (ConnectionManagerSettings.AllowSavingSecretServerCredentials == false)
                {
                    if (UsedStoredCredentials != false)
                    {
                        if (interactiveConnectWasUsed == false)
                        {
                            await this.ProcessInteractiveReconnect(repository).ConfigureAwait(false);
                        }
                    }
                }

                // Reached only on success. The repository is unlocked and persisted through the
                // assistance service before State becomes Connected.
                Repository.IsLocked = false;
                Repository.IsUnlocking = false;
                await secretServerConnectAssistance.UpdateSecretServerConnectionAndApplySettings(Repository);
                State = ConnectionStateEnum.Connected;
                log.LogDebug("SecretServer connection '" + url + "' has been just initialized.");
                repository = null;
            }
            catch (Exception exception)
            {
                log.LogDebug("SecretServer connection with '" + url + "' has been permanently disconnected or never was connected before by some reason.");

                // Close disposes the client and sets Disposed, replacing Connecting; the
                // disconnected message is then published and the exception is thrown again.
                this.Close();

                var repositoryDisconnectedMessage = new RepositoryDisconnectedMessage(this, Repository.Id);
                messenger.Publish(repositoryDisconnectedMessage);

                throw exception;
            }
            finally
            {
                if (reconnectLockTaken)
                {
                    SyncReconnect.Release();
                }
            }
        }

     /// <summary>
     /// Public wrapper that turns the result of ConnectToSecretServerImpl into State. It always
     /// takes the CreateAccessToken path because useRefreshToken keeps its default of false, and on
     /// an exception it sets Disconnected and rethrows.
     /// </summary>
     public async Task 
     <bool> ConnectToSecretServer(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource = null)
        {
            State = ConnectionStateEnum.Сonnecting;

            try
            {
                var result = await ConnectToSecretServerImpl(secretServerRepository, cancelTaskCompletionSource);
                if (result)
                {
                    State = ConnectionStateEnum.Connected;
                }
                else
                {
                    State = ConnectionStateEnum.Disconnected;
                }

                return result;
            }
            catch (System.Exception e)
            {
                log.LogError(e, $"{nameof(ConnectToSecretServer)} method was exited by some error");
                State = ConnectionStateEnum.Disconnected;
                throw;
            }
        }
     private async Task 
     <bool> ConnectToSecretServerImpl(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource = null, bool useRefreshToken = false)
        {
            string authNote = useRefreshToken ? "Refresh Token" : "Access Token";

            try
            {
                // The refresh path needs both the flag and a non-empty RefreshToken. For example,
                // useRefreshToken true with an empty RefreshToken still calls CreateAccessToken.
                var tokenResponse = useRefreshToken && !String.IsNullOrEmpty(RefreshToken) ? await RefreshTokenOnServer(secretServerRepository, cancelTaskCompletionSource)
                                                                                            : await CreateAccessToken(secretServerRepository, cancelTaskCompletionSource);
                if (tokenResponse == null)
                {
                    return false;
                }

                // The token goes on the client before the user, version and settings calls, which
                // need it. This also replaces RefreshToken with the refresh_token value from the
                // response.
                SetAccessToken(tokenResponse.access_token, tokenResponse.refresh_token, tokenResponse.expires_in);
                log.LogDebug("Successfully authenticated to {authType} via {authNote}; token final expiration time is {tokenExpirationTime}.",
                    secretServerRepository.AuthType, authNote, TokenCreatedOn.AddSeconds(TokenExpiresIn));

                // After the token is verified, we should reload the current user's ID in order that custom
                // settings were loaded successfully in other requests.
                using (var busyHelper = new BusyHelper<T>(this))
                {
                    var currentUser = await GetCurrentUser();

                    // A null version means detection failed. A version below the minimum throws
                    // SecretServerVersionException before Repository is replaced, so the previous
                    // Repository stays.
                    var version = await CheckSecretServerVersionAndLicense();
                    var versionAsString = version == null ? "<N/A>" : $"{version.Major}.{version.Minor}.{version.Build}";
                    log.LogWarning("Successfully connected to SecretServer on Repository {id} url {url} version {version}", secretServerRepository.Id, secretServerRepository.Url, versionAsString);
                    ApplyApiRestrictionFlags(version);

                    // PinCode, Token and possibly the credentials are cleared on a mapped copy,
                    // leaving the caller's secretServerRepository unchanged.
                    var repository = mapper.Map<SecretServerRepository, SecretServerRepository>(secretServerRepository);
                    repository.PinCode = null;
                    repository.Token = null;

                    User = mapper.Map<SecretUser>(currentUser);
                    ConnectionManagerSettings = await GetConnectionManagerSettings();
                    repository.ConnectionManagerSettings = ConnectionManagerSettings;
                    // Username and password are removed when the server forbids saving them or
                    // when the repository does not store credentials locally.
                    if (!repository.ConnectionManagerSettings.AllowSavingSecretServerCredentials || !repository.StoreCredentialsInLocalStorage)
                    {
                        repository.UserName = null;
                        repository.Password = null;
                    }

                    // Repository is swapped only after every follow-up call has succeeded.
                    Repository = repository;
                    return true;
                }
            }
            catch (Exception exception)
            {
                log.LogDebug("Authentication error: {authType}, {authNote}, {exceptionMessage}.",
                    secretServerRepository.AuthType, authNote, exception.Message);
                throw;
            }
        }

        public virtual void Close()
        {
            secretServerClient?.Dispose();
            State = ConnectionStateEnum.Disposed;
        }

        /// <summary>
        /// Compares the stored User.Id string with the remote user's Id. Any exception, including a
        /// null User, gives false.
        /// </summary>
        public async Task<bool> CheckConnection()
        {
            try
            {
                var remoteUser = await GetCurrentUser().ConfigureAwait(false);
                return User.Id == remoteUser?.Id.ToString();
            }
            catch
            {
                // nop
            }

            return false;
        }

        #endregion ISecretServerConnection implementation
        protected void RaiseBusyStarted()
        {
            OnBusyStarted?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseOnBusyEnded()
        {
            OnBusyEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Пробует тихо обновить access_token через refresh_token.
        /// Возвращает результат попытки: успех, временная сетевая ошибка или неудача.
        /// </summary>
        private async Task<RefreshReconnectOutcome> ProcessReconnectUsingRefreshToken(SecretServerRepository repository)
        {
            try
            {
                var connected = await ConnectToSecretServerImpl(repository, cancelTaskCompletionSource: null, useRefreshToken: true).ConfigureAwait(false);
                return connected ? RefreshReconnectOutcome.Success : RefreshReconnectOutcome.Failed;
            }
            catch (RequestNetworkErrorException exception)
            {
                log.LogDebug("Silent refresh token reconnect to {url} failed due to transient network error: {message}", url, exception.Message);
                return RefreshReconnectOutcome.TransientNetworkError;
            }
            catch (Exception exception)
            {
                log.LogDebug("Silent refresh token reconnect to {url} failed: {message}", url, exception.Message);
                return RefreshReconnectOutcome.Failed;
            }
        }

        /// <summary>
        /// Does nothing by default; overrides can plan another refresh after a transient network
        /// error.
        /// </summary>
        protected virtual void ScheduleTokenRefreshRetry() { }

        /// <summary>
        /// Tries a stored-credential connect first. A false result or any exception, which is
        /// swallowed here, falls back to interactive login.
        /// </summary>
        private async Task ProcessReconnect(SecretServerRepository repository)
        {
            try
            {
                if (await ConnectToSecretServer(repository))
                {
                    return;
                }
            }
            catch
            {
            }
            await ProcessInteractiveReconnect(repository);
        }

        /// <summary>
        /// The manager must return this same instance; any other result throws, and Reconnect then
        /// closes the connection and publishes the disconnected message. oldUser is taken before
        /// the call because a successful connect replaces User, and a different user Id triggers an
        /// explorer refresh.
        /// </summary>
        private async Task ProcessInteractiveReconnect(SecretServerRepository repository)
        {
            var oldUser = User;
            var connection = await secretServerConnectionManager.InteractiveConnect(repository, this).ConfigureAwait(false);
            if (connection == this)
            {
                interactiveConnectWasUsed = true;
                if (oldUser.Id != User.Id)
                {
                    log.LogDebug("User changed on reconnect. Updating explorer tree and reloading user settings");
                    messenger.Publish(new ExplorerFolderRefreshedMessage(this, Repository.Id));
                }
            }
            else
            {
                throw new Exception("Secret webclient could not be initialized");
            }
        }

        private async Task<CurrentUserModel> GetCurrentUser()
        {
            return await secretServerClient.GetCurrentUser().ConfigureAwait(false);
        }

        /// <summary>
        /// Any failure to fetch or parse the version, such as a null version string, is logged and
        /// leaves version null, which skips the minimum check. Licence request exceptions are not
        /// caught and propagate.
        /// </summary>
        private async Task<Version> CheckSecretServerVersionAndLicense()
        {
            Version? version = null;
            try
            {
                var versionResponse = await secretServerClient.GetVersion().ConfigureAwait(false);
                var versionStr = versionResponse.model?.version;
                version = new Version(versionStr);
            }
            catch (Exception ex)
            {
                log.LogError("Failed to detect version", ex);
            }

            if (version != null && version < SecretServerVersion.MinimumRequiredVersion)
            {
                throw new SecretServerVersionException(SecretServerVersion.MinimumRequiredVersion.ToString());
            }
            var licenseResponse = await secretServerClient.GetLicense().ConfigureAwait(false);
            var isLicensed = licenseResponse.IsLicensed;

            return version;
        }

        /// <summary>
        /// With a null version, IsSecretStateMethodAllowed becomes false, because Version's
        /// comparison treats null as lower, and IsSupportNewEditSecretUrl keeps its previous value.
        /// </summary>
        private void ApplyApiRestrictionFlags(Version version)
        {
            IsSecretStateMethodAllowed = version >= SecretServerVersion.MinimumVersionSupportsSecretStateMethod;
            if (version != null)
            {
                IsSupportNewEditSecretUrl = version >= SecretServerVersion.MinimumVersionSupportsNewSecretsEdit;
            }
        }

        /// <summary>
        /// If the settings request or the mapping fails, the defaults allow local connections and
        /// saving credentials, so the credential-policy check in Reconnect does not force a login.
        /// </summary>
        private async Task<ConnectionManagerSettings> GetConnectionManagerSettings()
        {
            try
            {
                var response = await secretServerClient.GetConnectionManagerSettings();
                var settings = mapper.Map<ConnectionManagerSettings>(response);
                return settings;
            }
            catch (Exception)
            {
                return new ConnectionManagerSettings
                {
                    AllowLocalConnections = true,
                    AllowSavingSecretServerCredentials = true,
                };
            }
        }

        /// <summary>
        /// TokenCreatedOn uses local time (DateTime.Now), and RefreshToken is overwritten even with
        /// a null value.
        /// </summary>
        public virtual void SetAccessToken(string accessToken, string refreshToken, long expiresIn)
        {
            secretServerClient.SetAccessToken(accessToken);
            TokenCreatedOn = DateTime.Now;
            TokenExpiresIn = expiresIn;
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// Wait unitl reconnect is finished (if in progress)
        /// </summary>
        public async Task WaitSyncReconnect()
        {
            await SyncReconnect.WaitAsync();
            SyncReconnect.Release();
        }
    }
}
