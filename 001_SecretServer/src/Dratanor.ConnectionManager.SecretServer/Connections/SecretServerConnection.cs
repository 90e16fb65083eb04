/*
 * Signs a user in to a Secret Server vault and prepares the HTTP clients used afterwards. The
 * protected overrides supply first-time token creation and refresh. Creation picks a path by the
 * repository's auth type: local and Windows logins post credentials through the auth client, with
 * headers and timeout set per two-factor method before and after the request. Browser types hand
 * off to the external browser login manager. Once a token path finishes, the secret client is
 * rebuilt with JSON headers and a 30 second timeout.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.SecretServer.Clients;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecureStrings;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.SecretServer.Connections
{
    internal class SecretServerConnection : ConnectionBase<SecretServerConnection>, ISecretServerConnection
    {
        /// <summary>
        /// Header name and values sent with auth requests; the same header carries either a PIN
        /// code or a push or phone choice for Duo.
        /// </summary>
        private const string HttpHeaderDuoAuth = "OTP";
        private const string HttpHeaderValueDuoPush = "push";
        private const string HttpHeaderValueDuoPhoneCall = "phone";
                
        private readonly IBrowserLoginManager externalBrowserLoginManager;
        private Microsoft.Extensions.Logging.ILoggerFactory logProvider;

        private ISecretServerAuthClient ssAuthClient;

        public SecretServerConnection(
            ISecretServerConnectionManager secretServerConnectionManager, IMapper mapper, ILoggerFactory logProvider, 
            IBrowserManager browserManager, IMvxMessenger messenger, ISecretServerConnectAssistance secretServerConnectAssistance, 
            IBrowserLoginManager externalBrowserLoginManager, IAppSettings appSettings) : base(secretServerConnectionManager, mapper, browserManager, messenger, secretServerConnectAssistance, appSettings)
        {
            this.externalBrowserLoginManager = externalBrowserLoginManager;
            this.logProvider = logProvider;
            log = logProvider.CreateLogger<SecretServerConnection>();

            // Built once per connection; its HTTP client is recreated through CreateHttpClient
            // before each login path, and it is disposed in Close.
            ssAuthClient = new SecretServerAuthClient(logProvider);
            secretServerClient = new SecretServerClient(logProvider, mapper);
        }

        protected override async Task<TokenResponse> RefreshTokenOnServer(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            // The using declaration scopes the helper to this method, so it is disposed when the
            // method returns or throws.
            using var busy = new BusyHelper<SecretServerConnection>(this);
            // Uses the RefreshToken already held by the connection rather than anything from the
            // repository.
            var refreshTokenResponse = await ssAuthClient.CreateAccessTokenUsingRefreshToken(RefreshToken).ConfigureAwait(false);
            return refreshTokenResponse;
        }

        protected override async Task<TokenResponse> CreateAccessToken(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            TokenResponse tokenResponse = null;
            switch (secretServerRepository.AuthType)
            {
                case SecretServerAuthType.Local:
                case SecretServerAuthType.Windows:
                    // First configuration uses afterConnect false, so the Duo types get a 5 minute
                    // timeout while the user answers a push or call.
                    SetHttpClientForCreateTokenRequest(secretServerRepository, false);
                    // Calls the two-argument overload below, which has no cancellation source.
                    tokenResponse = await CreateAccessToken(secretServerRepository);
                    // Reconfigures with afterConnect true, which shortens the Duo timeouts back to
                    // 30 seconds.
                    SetHttpClientForCreateTokenRequest(secretServerRepository, true);
                    break;
                case SecretServerAuthType.Browser:
                case SecretServerAuthType.LogonServiceBrowserAuth:
                    // Browser logins always get a 5 minute timeout and the phone header, whatever
                    // the two-factor type is.
                    ssAuthClient.CreateHttpClient(url, TimeSpan.FromMinutes(5), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, HttpHeaderValueDuoPhoneCall, false);
                    tokenResponse = await CreateAccessTokenExternal(secretServerRepository, cancelTaskCompletionSource);
                    break;
                default:
                    // Unknown auth types throw here, before the secret client is rebuilt.
                    throw new NotSupportedException();
            }
            // Runs for every supported type, even when the browser path returned a null token.
            secretServerClient.CreateHttpClient(url, TimeSpan.FromSeconds(30), BypassHttpsErrors, Clients.SecretServerClient.HttpHeaderValueJson, null, null, true);
            return tokenResponse;
        }

        private async Task<TokenResponse> CreateAccessTokenExternal(SecretServerRepository repository, TaskCompletionSource<CancelationReasonEnum> cancelLoginSource)
        {
            // A null result is passed through as a null response, not turned into an exception.
            var token = await externalBrowserLoginManager.LoginExternalBrowser(repository.GetVaultLoginUrl(), cancelLoginSource);
            if (token == null)
            {
                return null;
            }

            // Only the access and refresh tokens are copied, so any other TokenResponse members
            // keep their defaults.
            return new TokenResponse()
            {
                access_token = token.AccessToken,
                refresh_token = token.RefreshToken
            };
        }
        
        private async Task<TokenResponse> CreateAccessToken(SecretServerRepository repository)
        {
            using var busy = new BusyHelper<SecretServerConnection>(this);
            var credentials = string.IsNullOrEmpty(repository.Domain) ? repository.UserName : $@"{repository.Domain}\{repository.UserName}";
            // A null Password sends a null password instead of throwing.
            var res = await ssAuthClient.CreateAccessToken(credentials, repository.Password?.GetPlainText()).ConfigureAwait(false);
            return res;
        }

        /// <summary>
        /// afterConnect changes only the timeout for the two Duo types: false gives 5 minutes and
        /// true gives 30 seconds. Email and the default case use 30 seconds either way. Example:
        /// DuoMobileApp before the request uses 5 minutes with the push value, then 30 seconds with
        /// the push value after it.
        /// </summary>
        private void SetHttpClientForCreateTokenRequest(SecretServerRepository secretServerRepository, bool afterConnect)
        {
            switch (secretServerRepository.TwoFactorAuthType)
            {
                case SecretServerTwoFactorAuthType.TwoFactorAuthEmail:
                    // Both the before and after calls throw when no PIN is set, so no token
                    // request is sent without it.
                    if (string.IsNullOrEmpty(secretServerRepository.PinCode))
                    {
                        throw new InvalidOperationException();
                    }
                    ssAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(30), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, secretServerRepository.PinCode, false);
                    break;
                case SecretServerTwoFactorAuthType.TwoFactorAuthDuoWebApp:
                    if (afterConnect == false)
                    {
                        ssAuthClient.CreateHttpClient(url, TimeSpan.FromMinutes(5), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, HttpHeaderValueDuoPhoneCall, false);
                    }
                    else
                    {
                        ssAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(30), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, HttpHeaderValueDuoPhoneCall, false);
                    }
                    break;
                case SecretServerTwoFactorAuthType.TwoFactorAuthDuoMobileApp:
                    if (afterConnect == false)
                    {
                        ssAuthClient.CreateHttpClient(url, TimeSpan.FromMinutes(5), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, HttpHeaderValueDuoPush, false);
                    }
                    else
                    {
                        ssAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(30), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, HttpHeaderDuoAuth, HttpHeaderValueDuoPush, false);
                    }
                    break;
                default:
                    // No two-factor header is sent for types without a case here.
                    ssAuthClient.CreateHttpClient(url, TimeSpan.FromSeconds(30), BypassHttpsErrors, SecretServerAuthClient.HttpHeaderUserAgent, null, null, false);
                    break;
            }
        }

        public override void SetAccessToken(string accessToken, string refreshToken, long expiresIn)
        {
            // Only forwards to the base implementation.
            base.SetAccessToken(accessToken, refreshToken, expiresIn);
        }

        public override void Close()
        {
            // Base cleanup runs first; the null-conditional call copes with an auth client that is
            // null.
            base.Close();
            ssAuthClient?.Dispose();
        }


        public override Task ChallengeMfaSecret(SecretServerSecret secret)
        {
            // MFA challenges on secrets are not available on this connection type, so this always
            // throws.
            throw new Exceptions.SecretServerFeatureNotSupportedException();
        }
        
        public override Task<PlatformToken> ChallengeMfaExternal(SecretServerSecret secret, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
        {
            // Always throws, so it never returns a task.
            throw new Exceptions.SecretServerFeatureNotSupportedException();
        }
    }
}
