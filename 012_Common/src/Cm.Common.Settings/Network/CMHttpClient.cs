/*
 * Wraps an HttpClient bound to one base URL and picks how a client TLS certificate is supplied,
 * based on app settings. The constructor reads a selecting mode and a per-user map from URLs to
 * certificate thumbprints. In Automatic mode it leaves the choice to the platform. In Manual mode
 * it loads the mapped certificate, or asks the certificate provider and records the chosen
 * thumbprint in the map. The handler is used only when a certificate, Automatic mode or the
 * server-validation override needs it. Requests then go through the Get/Post/Put wrappers, and
 * SetAccessToken sets the Bearer header shared by all later calls.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Dratanor.ConnectionManager.Common.Interfaces;
using MvvmCross;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Network
{
    public class CMHttpClient : ICMHttpClient
    {
        private const string userAgent = "vault-application";
        private HttpClient client;

        private HttpClientHandler handler;

        private IUserCertificateProvider userCertificateProvider;

        private readonly IAppSettings appSettings;

        private readonly ILoggerFactory loggerFactory;

        private readonly ILogger<CMHttpClient> logger;

        private X509Certificate2 clientCertificate;

        /// <summary>
        /// Delegates with a 30-second timeout.
        /// </summary>
        public CMHttpClient(Uri url, bool bypassHttpsErrors = false, string acceptHeader = null, string requestHeaderName = null, string requestHeaderVal = null, bool connection = false)
            :this(url,new TimeSpan(0,0,30), bypassHttpsErrors, acceptHeader, requestHeaderName, requestHeaderVal, connection)
        {
        }

        public CMHttpClient(Uri url, TimeSpan timeout, bool bypassHttpsErrors = false, string acceptHeader = null, string requestHeaderName = null, string requestHeaderVal = null, bool connection = false)
        {
            // These dependencies come from the MvvmCross container, so they must be registered
            // before any instance is built.
            appSettings = Mvx.IoCProvider.Resolve<IAppSettings>();
            loggerFactory = Mvx.IoCProvider.Resolve<ILoggerFactory>();
            logger = loggerFactory.CreateLogger<CMHttpClient>();
            string _userCertificateSelectingMode = appSettings.GetConfigValue(GeneralConfigKey.UserSSLCertificateSelectingMode);
            // Stays Manual unless the configured mode is exactly "Automatic".
            ClientCertificateOption _userCertificateOptions = ClientCertificateOption.Manual;
            this.handler = new HttpClientHandler();
            string clientCertificateOriginalUrl = url.OriginalString.TrimEnd('/');

            string _certsMap = appSettings.GetConfigValue(GeneralConfigKey.UserSSLCertificatesThumbprint);
            // The lookup runs regardless of mode, but its result is only used in the Manual
            // branch.
            string certThumbprintForUrl = FindCertThumbprintForUrl(_certsMap, clientCertificateOriginalUrl);
            // Passing connection as true, or leaving the mode blank, skips certificate selection
            // entirely.
            if (!string.IsNullOrWhiteSpace(_userCertificateSelectingMode) && !connection)
            {
                userCertificateProvider = Mvx.IoCProvider.Resolve<IUserCertificateProvider>();
                if (_userCertificateSelectingMode == "Automatic")
                {
                    _userCertificateOptions = ClientCertificateOption.Automatic;
                    logger.LogDebug("+++NOTE+++ Setting Client certificate option to Automatic. User certificates will be added to the HttpClient upon request.");
                }
                else if (_userCertificateSelectingMode == "Manual")
                {
                    if (clientCertificate == null)
                    {
                        // With no thumbprint mapped for this URL, the user is asked through the
                        // provider.
                        if (string.IsNullOrWhiteSpace(certThumbprintForUrl))
                        {
                            clientCertificate = userCertificateProvider.GetUserCertificate();
                            if (clientCertificate != null)
                            {
                                // Appends a "url|thumbprint;" entry to the existing map text, so
                                // the next client built for the same URL finds it and skips the
                                // prompt.
                                bool success = appSettings.SetConfigPerUserValue(GeneralConfigKey.UserSSLCertificatesThumbprint, $"{_certsMap}{clientCertificateOriginalUrl}|{clientCertificate.Thumbprint};");
                                logger.LogDebug("+++NOTE+++ Retrieved user certificate was automatically recorded for future Client certificate requests. Thumbprint: " + clientCertificate?.Thumbprint);
                            }
                            else
                            {
                                logger.LogDebug(@"+++NOTE+++ No active user certificate was selected via the selection dialog. Not requesting certificate.");
                            }                            
                        }
                        else
                        {
                            // The thumbprint mapped for this URL is resolved back to a certificate
                            // through the provider.
                            clientCertificate = userCertificateProvider.GetCertByThumbprint(certThumbprintForUrl);
                            logger.LogDebug("+++NOTE+++ Found a certificate stored via its thumbprint, via the Map, for the current URL. Thumbprint: " + clientCertificate?.Thumbprint);
                        }
                    }
                }
            }
            
            // An explicit certificate is added directly; otherwise the handler falls back to the
            // selected option.
            if (clientCertificate != null)
            {
                handler.ClientCertificates.Add(clientCertificate);
            }
            else
            {
                handler.ClientCertificateOptions = _userCertificateOptions;
            }

            if (bypassHttpsErrors)
            {
                handler.ServerCertificateCustomValidationCallback = (HttpRequestMessage httpRequestMessage, X509Certificate2 cert, X509Chain cetChain, System.Net.Security.SslPolicyErrors policyErrors) =>
                {
                    // Passes a server certificate only when there are no errors or the only error
                    // is RemoteCertificateChainErrors; a name mismatch, or chain errors combined
                    // with another flag, is still rejected.
                    return policyErrors == System.Net.Security.SslPolicyErrors.None || policyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors;
                };
            }

            // When none of these apply, a plain HttpClient is created and the configured handler
            // is not attached to it.
            if (clientCertificate != null || _userCertificateOptions == ClientCertificateOption.Automatic || bypassHttpsErrors)
            {
                client = new HttpClient(handler);
            }
            else
            {
                client = new HttpClient();
                logger.LogDebug(@"+++NOTE+++ Creating a new HttpClient vs HttpClient(Handler), as no client certificate information is set.");
            }
            
            client.BaseAddress = url;
            client.DefaultRequestHeaders.Add("User-Agent", userAgent);
            client.Timeout = timeout;

            // Replaces any existing accept types with the single given media type.
            if (!string.IsNullOrEmpty(acceptHeader))
            {
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(acceptHeader));
            }

            if (!string.IsNullOrEmpty(requestHeaderName))
            {
                // requestHeaderVal is added only when requestHeaderName is non-empty.
                client.DefaultRequestHeaders.Add(requestHeaderName, requestHeaderVal);
            }
        }

        private string FindCertThumbprintForUrl(string html, string url)
        {
            if (string.IsNullOrEmpty(html) || string.IsNullOrEmpty(url))
                return null;

            string[] htmlArr = html.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var htmlPartial in htmlArr)
            {
                // The split limit of 2 keeps any further '|' inside the value, and entries without
                // a '|' are ignored.
                var tokens = htmlPartial.Split(new[] { '|' }, 2);
                if (tokens.Length == 2)
                {
                    string key = tokens[0];
                    string val = tokens[1];
                    if (string.Equals(key, url, StringComparison.OrdinalIgnoreCase))
                    {
                        // If a URL appears more than once, the first entry wins.
                        return val;
                    }
                }
            }

            return null;
        }


        public void Dispose()
        {
            client?.Dispose();
            handler?.Dispose();
        }

        public string GetAccessToken()
        {
            // Returns the token last set through SetAccessToken, or null once it has been cleared.
            return client.DefaultRequestHeaders.Authorization?.Parameter;
        }

        public async Task<HttpResponseMessage> GetAsync(string requestUri)
        {
            return await client.GetAsync(requestUri);
        }

        public async Task<HttpResponseMessage> PostAsync(string requestUri, HttpContent content)
        {
            return await client.PostAsync(requestUri, content);
        }

        public async Task<HttpResponseMessage> PutAsync(string requestUri, HttpContent content)
        {
            return await client.PutAsync(requestUri, content);
        }

        public void SetAccessToken(string accessToken)
        {
            // A null or empty token removes the Authorization header from all subsequent requests.
            if (string.IsNullOrEmpty(accessToken))
            {
                client.DefaultRequestHeaders.Authorization = null;
            }
            else
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            }
        }
    }
}
