/*
 * Connects to a vault through a platform identity service. It gets access tokens by a device-code
 * browser flow, finds the platform's active default vault, and points the secret server client at
 * that vault's URL. Each time a token is obtained or refreshed, FinalizeToken starts a background
 * wait that calls Reconnect shortly before the token expires. One shared cancellation source lets
 * each new wait cancel the previous one, and Close cancels the one still pending. MFA-protected
 * secrets use the same device-code polling with extra arguments, and the token that results
 * replaces the connection's token.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Clients;

namespace Dratanor.ConnectionManager.SecretServer.Connections
{
    /// <summary>
    /// Token lifetime lives in TokenExpiresOn from the base class; the platform auth client holds
    /// the same access token for its own requests.
    /// </summary>
    internal class PlatformConnection : ConnectionBase<PlatformConnection>, IPlatformConnection, IVaultConnection
    {
        /// <summary>
        /// Cancellation source for the pending WaitForTokenExpiration; every new wait cancels and
        /// replaces it, and Close cancels it and sets it to null.
        /// </summary>
        private CancellationTokenSource tokenExpirationTaskCancellation;
        /// <summary>
        /// Seconds before expiry at which a refresh is scheduled; with expires_in 3600 and a delay
        /// of 300, Reconnect runs after 3300 seconds.
        /// </summary>
        private int tokenExpirationDelay;
        /// <summary>
        /// Lifetime in seconds of the most recently refreshed token, as reported by the server.
        /// </summary>
        private long initialTokenExpirationTime;

        /// <summary>
        /// One value with three uses: the HTTP client timeout, the wait before retrying a failed
        /// refresh, and the safety margin in IsAccessTokenExpired.
        /// </summary>
        private const int TokenRefreshRetryDelaySec = 30;

        private readonly IBrowserLoginManager browserLoginManager;
        private readonly IForegroundWindowManager foregroundWindowManager;

        private IPlatformAuthClient platformAuthClient;

        /// <summary>
        /// Both HTTP clients are built here from the logger factory rather than injected, and
        /// neither has a base address until CreateHttpClient is called.
        /// </summary>
        public PlatformConnection(ISecretServerConnectionManager secretServerConnectionManager, IMapper mapper, ILoggerFactory logProvider, IBrowserManager browserManager, IMvxMessenger messenger, ISecretServerConnectAssistance secretServerConnectAssistance, IBrowserLoginManager externalBrowserLoginManager, IForegroundWindowManager foregroundWindowManager, IAppSettings appSettings)
            : base(secretServerConnectionManager, mapper, browserManager, messenger, secretServerConnectAssistance, appSettings)
        {
            this.log = logProvider.CreateLogger<PlatformConnection>();
            this.platformAuthClient = new PlatformAuthClient(logProvider);
            this.secretServerClient = new SecretServerClient(logProvider, mapper);
            this.tokenExpirationDelay = appSettings.TokenExpirationDelay;
            
            this.browserLoginManager = externalBrowserLoginManager;
            
            this.foregroundWindowManager = foregroundWindowManager;
        }


        public override void Init(Uri url, bool bypassHttpsErrors)
        {
            base.Init(url, bypassHttpsErrors);
            // The auth client must get its HTTP client here or in CreateAccessToken before any
            // token or vault call is made on it.
            platformAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(TokenRefreshRetryDelaySec), bypassHttpsErrors);
        }


        /// <summary>
        /// Refreshes with the stored refresh token and schedules the next refresh; any failure
        /// leaves the auth client without a token and is passed on to the caller.
        /// </summary>
        protected override async Task<TokenResponse> RefreshTokenOnServer(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            try
            {
                // Within 30 seconds of TokenExpiresOn the refresh is refused outright instead of
                // risking a token that lapses mid-request.
                if (IsAccessTokenExpired())
                {
                    platformAuthClient.SetAccessToken(string.Empty);
                    throw new InvalidOperationException("Cannot refresh token. Authentication refresh time has expired.");
                }

                var tokenResponse = await platformAuthClient.CreateAccessTokenUsingRefreshToken(RefreshToken).ConfigureAwait(false);

                // The next refresh is scheduled from the new expires_in, and TokenExpiresOn is
                // then measured from the current time.
                FinalizeToken(secretServerRepository, tokenResponse);

                initialTokenExpirationTime = tokenResponse.expires_in;
                TokenExpiresOn = DateTime.UtcNow.AddSeconds(tokenResponse.expires_in);

                return tokenResponse;
            }
            catch (Exception ex)
            {
                log.LogDebug($"PlatformConnection failed to refresh token. Exception Message: {ex.Message}");
                
                // Clear Platform token from HTTP client to mark connection as not connected
                platformAuthClient.SetAccessToken(string.Empty);
                // Rethrown after clearing the token so the caller still sees the original failure.
                throw;
            }
        }

        protected override async Task<TokenResponse> CreateAccessToken(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            TokenResponse tokenResponse = null;

            // The HTTP client is rebuilt with the current url and HTTPS setting on every new
            // login.
            platformAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(TokenRefreshRetryDelaySec), BypassHttpsErrors);

            // Let's see what authentication type has repo
            switch (secretServerRepository.AuthType)
            {
                // Both browser modes use the device-code flow; any other auth type is rejected
                // with NotSupportedException.
                case SecretServerAuthType.Browser:
                case SecretServerAuthType.BrowserDeviceCode:
                    tokenResponse = await CreateAccessTokenForPlatformExternal(cancelTaskCompletionSource).ConfigureAwait(false);
                    break;

                default:
                    throw new NotSupportedException();
            }

            // The vault list request needs the new token, so it is set on the auth client first.
            platformAuthClient.SetAccessToken(tokenResponse.access_token);

            var vaultList = await platformAuthClient.GetVaultsList().ConfigureAwait(false);
            // Takes the first vault that is both active and default; a missing list or vault list
            // gives null.
            var vault = vaultList?.vaults?.FirstOrDefault(s => (s.isActive && s.isDefault));

            if (vault == null)
            {
                // Returning null skips FinalizeToken, so no refresh is scheduled and the secret
                // server client is not pointed at any vault.
                return null;
            }

            var baseServerUrl = new Uri(vault.connection.url.EndsWith("/") ? vault.connection.url : vault.connection.url + "/");
            secretServerClient.CreateHttpClient(baseServerUrl, TimeSpan.FromSeconds(TokenRefreshRetryDelaySec), BypassHttpsErrors);

            FinalizeToken(secretServerRepository, tokenResponse);

            return tokenResponse;
        }


        /// <summary>
        /// Schedules Reconnect tokenExpirationDelay seconds before expiry. With expires_in 200 and
        /// a delay of 300 nothing is scheduled, and the token just runs out.
        /// </summary>
        private void FinalizeToken(SecretServerRepository secretServerRepository, TokenResponse token)
        {
            log.LogDebug($"PlatformConnection created the new token. Connection URL: {url}. ExpiresIn: {token.expires_in}. Delay Seconds: {tokenExpirationDelay}");

            if (token.expires_in > tokenExpirationDelay)
            {
                int tokenRefreshIntervalInSeconds = (int)(token.expires_in - tokenExpirationDelay);
                log.LogDebug($"PlatformConnection is scheduling the token refresh. DelaySeconds: {tokenRefreshIntervalInSeconds}");
                // Runs without being awaited; WaitForTokenExpiration catches its own exceptions,
                // so none go unobserved.
                _ = WaitForTokenExpiration(tokenRefreshIntervalInSeconds);
            }
            else
            {
                log.LogDebug($"PlatformConnection does not need to schedule the token refresh. Time till token expiration is less that required delay.");
            }
        }

        /// <summary>
        /// Retries after 30 seconds and replaces any refresh wait still pending.
        /// </summary>
        protected override void ScheduleTokenRefreshRetry()
        {
            log.LogDebug($"PlatformConnection failed to run the token refresh. Connection URL: {url}. Retry in {TokenRefreshRetryDelaySec} seconds.");
            _ = WaitForTokenExpiration(TokenRefreshRetryDelaySec);
        }

        /// <summary>
        /// Waits timeoutSec seconds, then reconnects. Cancellation and user cancellation end it
        /// quietly, and other errors are logged and never rethrown.
        /// </summary>
        private async Task WaitForTokenExpiration(int timeoutSec)
        {
            try
            {
                // Cancel the task if the new task was requested
                if (tokenExpirationTaskCancellation != null)
                {
                    if (!tokenExpirationTaskCancellation.IsCancellationRequested)
                    {
                        tokenExpirationTaskCancellation.Cancel();
                    }
                }

                tokenExpirationTaskCancellation = new CancellationTokenSource();

                // Seconds are converted to milliseconds; 30 becomes 30000.
                await Task.Delay(timeoutSec * 1000, tokenExpirationTaskCancellation.Token).ConfigureAwait(false);

                log.LogDebug($"PlatformConnection is running the reconnect after token was expired. Connection URL: {url}");

                await Reconnect(false).ConfigureAwait(false);
            }
            catch (AggregateException aggrEx)
            {
                foreach (var ex in aggrEx.InnerExceptions)
                {
                    if (ex is TaskCanceledException)
                    {
                        log.LogDebug($"PlatformConnection termination has been requested using cancellation token. Connection URL: {url}");
                        return;
                    }
                }
                log.LogError(aggrEx, $"PlatformConnection cannot handle token expiration. Connection URL: {url}.");
            }
            catch (TaskCanceledException)
            {
                log.LogDebug($"PlatformConnection termination has been requested using cancellation token. Connection URL: {url}");
            }
            catch (ConnectionCanceledByUserException)
            {
                log.LogDebug($"Connection has been cancelled by user. PlatformConnection will not try to reconnect. Connection URL: {url}");
            }
            catch (OperationCanceledException)
            {
                log.LogDebug($"PlatformConnection operation has been cancelled by the system. PlatformConnection will not try to reconnect. Connection URL: { url}");
            }
            catch (Exception ex)
            {
                log.LogError(ex, $"PlatformConnection cannot handle token expiration. Connection URL: {url}.");
            }
        }

        /// <summary>
        /// Runs the device-code flow: it asks for a code, opens the verification page in the
        /// browser, then polls for the token at the server's interval until it is granted, refused,
        /// cancelled or timed out.
        /// </summary>
        private async Task<TokenResponse> CreateAccessTokenForPlatformExternal(TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource, params KeyValuePair<string, string>[] args)
        {
            // A fresh source is never completed, so without a caller's source only success, an
            // error or the timeout ends the loop.
            if (cancelTaskCompletionSource == null)
            {
                cancelTaskCompletionSource = new TaskCompletionSource<CancelationReasonEnum>();
            }

            // Extra arguments, such as the MFA values from ChallengeMfaExternal, are passed to the
            // device code request.
            var deviceCodeResp = await platformAuthClient.GetDeviceCode(args);

            var loginUrl = $"{deviceCodeResp.verification_uri}?code={deviceCodeResp.user_code}&shouldShowQrCode=true";
            browserManager.OpenLoginUrl(loginUrl, false);

            // An interval of 0 would divide by zero in the loop bound and poll without pausing.
            if (deviceCodeResp.interval == 0)
            {
                deviceCodeResp.interval = 1;
            }

            // Guarantees at least one poll; for example, expires_in 0 with interval 1 becomes 1.
            if (deviceCodeResp.expires_in < deviceCodeResp.interval)
            {
                deviceCodeResp.expires_in = deviceCodeResp.interval;
            }

            var retryCount = 0;
            // The poll count uses integer division: expires_in 600 with interval 5 gives 120
            // polls, about ten minutes.
            while (retryCount < deviceCodeResp.expires_in / deviceCodeResp.interval)
            {
                var tokenResp = await platformAuthClient.GetDeviceToken(deviceCodeResp.device_code);

                // An empty error field means the user approved and the token was issued.
                if (string.IsNullOrEmpty(tokenResp.error))
                {
                    log.LogDebug("SS Platform APi:Sucessful auth dialog with token recevied");

                    // Now we can set the main windows on foreground
                    foregroundWindowManager.SetForegroundMainWindow();

                    return tokenResp;
                }
                // Only authorization_pending means "keep waiting"; any other error ends the login
                // with the server's description.
                if (tokenResp.error != "authorization_pending")
                {
                    throw new Exception(tokenResp.error_description);
                }

                // Sleeps one interval but wakes early if the caller completes the cancellation
                // source.
                await Task.WhenAny(cancelTaskCompletionSource.Task, Task.Delay(deviceCodeResp.interval * 1000));

                if (cancelTaskCompletionSource.Task.IsCompleted)
                {
                    // A refresh-triggered cancel is reported with its own exception type so
                    // callers can tell it from a user cancel.
                    if (cancelTaskCompletionSource.Task.Result == CancelationReasonEnum.Refresh)
                    {
                        throw new OperationCanceledByRefreshException();
                    }
                    else
                    {
                        throw new OperationCanceledException();
                    }
                }

                retryCount++;
            }

            // Reached when every allowed poll came back authorization_pending.
            throw new Exception("Authentication timeout.");
        }

        /// <summary>
        /// Builds a token from the repository's stored platform token. When only a cookie token
        /// exists, it is exchanged for a real token first.
        /// </summary>
        private async Task<TokenResponse> CreateAccessTokenForPlatform(SecretServerRepository repository)
        {
            TokenResponse tokenResponse;

            if (string.IsNullOrWhiteSpace(repository.PlatformToken?.AccessToken) && !string.IsNullOrWhiteSpace(repository.PlatformToken?.CookieToken))
            {
                PlatformToken platfomtToken;

                // Lets refresh the token from the cookie
                platfomtToken = await platformAuthClient.GetTokenFromCookie(repository.PlatformToken.CookieToken, url).ConfigureAwait(false);

                // Push back the usual token no need to refresh it all the time with cookie anymore
                repository.PlatformToken.AccessToken = platfomtToken.AccessToken;

                tokenResponse = new TokenResponse()
                {
                    access_token = platfomtToken.AccessToken,
                    refresh_token = platfomtToken.RefreshToken,
                    expires_in = platfomtToken.ExpiresIn,
                    token_type = platfomtToken.TokenType
                };
            }
            else
            {
                tokenResponse = new TokenResponse()
                {
                    access_token = repository.PlatformToken.AccessToken,
                    refresh_token = repository.PlatformToken.RefreshToken,
                    expires_in = repository.PlatformToken.ExpiresIn,
                    token_type = repository.PlatformToken.TokenType
                };
            }

            return tokenResponse;
        }

        /// <summary>
        /// Cancelling the pending wait stops a scheduled Reconnect from firing after the connection
        /// is closed.
        /// </summary>
        public override void Close()
        {
            base.Close();

            platformAuthClient?.Dispose();

            if (tokenExpirationTaskCancellation != null)
            {
                if (!tokenExpirationTaskCancellation.IsCancellationRequested)
                {
                    tokenExpirationTaskCancellation.Cancel();
                }
            }

            // Null lets the next WaitForTokenExpiration start without cancelling a disposed-of
            // source.
            tokenExpirationTaskCancellation = null;
        }

        /// <summary>
        /// State is Connecting during the challenge. A cancel leaves it Disconnected, and any other
        /// failure restores Connected before rethrowing, since the existing token is still in
        /// place.
        /// </summary>
        public override async Task ChallengeMfaSecret(SecretServerSecret secret)
        {
            try
            {
                State = ConnectionStateEnum.Сonnecting;

                log.LogDebug($"PlatformConnection is updating connection and vault token. Connection URL: {url}");

                var connectionToken = await ChallengeMfaSecretExternal(secret);


                // Schedules the refresh for the MFA token, then stores it on the base class and on
                // the auth client.
                FinalizeToken(Repository, connectionToken);
                this.SetAccessToken(connectionToken.access_token, connectionToken.refresh_token, connectionToken.expires_in);

                log.LogDebug($"PlatformConnection was established. Connection URL: {url}");

                State = ConnectionStateEnum.Connected;
            }
            catch (OperationCanceledException)
            {
                log.LogDebug($"PlatformConnection MFA challenge has been cancelled. Connection URL: {url}");
                State = ConnectionStateEnum.Disconnected;
            }
            catch (Exception ex)
            {
                log.LogInformation($"PlatformConnection failed to pass the MFA challenge. Connection URL: {url}. Exception: {ex}");
                State = ConnectionStateEnum.Connected;
                throw;
            }
        }

        /// <summary>
        /// A null result from the browser login manager is treated as the user cancelling;
        /// token_type is not set on the result.
        /// </summary>
        private async Task<TokenResponse> ChallengeMfaSecretExternal(SecretServerSecret secret)
        {
            var platfmrToken = await browserLoginManager.ShowEmptyExternalBrowser(Repository, this, secret);

            if (platfmrToken is null)
                throw new OperationCanceledException();

            // We will return refresh and acces tokens
            var token = new TokenResponse()
            {
                access_token = platfmrToken.AccessToken,
                refresh_token = platfmrToken.RefreshToken,
                expires_in = platfmrToken.ExpiresIn
            };

            return token;
        }


        /// <summary>
        /// Gets the secret's MFA data and passes acr_values and su_token into the device-code flow.
        /// Missing MFA data or a cancel surfacing as OperationCanceledException returns null
        /// instead of throwing.
        /// </summary>
        public override async Task<PlatformToken> ChallengeMfaExternal(SecretServerSecret secret, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            try
            {
                SecretMfaChallengeResponce mfaData = await secretServerClient.GetSecretMfaData(secret.Id).ConfigureAwait(false);

                if (mfaData == null)
                {
                    throw new OperationCanceledException();
                }

                var tokenResponse = await CreateAccessTokenForPlatformExternal(
                    cancelTaskCompletionSource,
                    new KeyValuePair<string, string>("acr_values", mfaData.acr_values),
                    new KeyValuePair<string, string>("su_token", mfaData.su_token)
                );

                var platformToken = new PlatformToken()
                {
                    AccessToken = tokenResponse.access_token,
                    RefreshToken = tokenResponse.refresh_token,
                    ExpiresIn = tokenResponse.expires_in
                };

                return platformToken;

            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike the base version, this also moves TokenExpiresOn to now plus expiresIn and
        /// updates the auth client's token.
        /// </summary>
        public override void SetAccessToken(string accessToken, string refreshToken, long expiresIn)
        {
            base.SetAccessToken(accessToken, refreshToken, expiresIn);

            TokenExpiresOn = DateTime.UtcNow.AddSeconds(expiresIn);
            this.platformAuthClient.SetAccessToken(accessToken);
        }

        /// <summary>
        /// Reports expiry 30 seconds early. If TokenExpiresOn is 12:00:00, this returns true from
        /// 11:59:30, and a null result counts as not expired.
        /// </summary>
        public bool IsAccessTokenExpired()
        {
            var currentTime = DateTime.UtcNow;
            var time = TokenExpiresOn - TimeSpan.FromSeconds(TokenRefreshRetryDelaySec);

            return time == null ? false : currentTime >= time;
        }
    }
}
