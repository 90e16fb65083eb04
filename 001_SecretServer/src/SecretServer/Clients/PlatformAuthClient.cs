using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    /// <summary>
    /// Authentication against the Platform: device code login, its token, the token of a browser cookie,
    /// the refresh of a token and the list of the tenant's vaults.
    /// </summary>
    internal class PlatformAuthClient : SecretServerClientBase<PlatformAuthClient>, IPlatformAuthClient
    {
        private const string DeviceCodeUrl = "ouath2/device/vaultbroker";
        private const string VaultsUrl = "vaultbroker/api/vaults";
        private const string DeviceCodeGrantType = "urn:ietf:params:oauth:grant-type:device_code";

        public PlatformAuthClient(ILoggerFactory logProvider)
        {
            log = logProvider.CreateLogger<PlatformAuthClient>();
        }

        public Task<DeviceCodeResponse> GetDeviceCode(params KeyValuePair<string, string>[] args)
        {
            return PostFormAsync<DeviceCodeResponse>(DeviceCodeUrl, args, false);
        }

        /// <summary>The token of a device code; while the user has not logged in, the answer holds error authorization_pending.</summary>
        public Task<TokenResponse> GetDeviceToken(string deviceCode)
        {
            return PostFormAsync<TokenResponse>(SecretServerClient.OAuth2Vault, new[]
            {
                new KeyValuePair<string, string>("grant_type", DeviceCodeGrantType),
                new KeyValuePair<string, string>("device_code", deviceCode)
            }, true);
        }

        /// <summary>The token of the browser's login cookie.</summary>
        public async Task<PlatformToken> GetTokenFromCookie(string token, Uri url)
        {
            try
            {
                var form = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string, string>("grant_type", "cookie"),
                    new KeyValuePair<string, string>("cookie", token)
                });
                var response = await HttpClient.PostAsync(new Uri(url, SecretServerClient.OAuth2Vault).ToString(), form).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessTokenErrorResponse(response).ConfigureAwait(false);
                }

                return JsonConvert.DeserializeObject<PlatformToken>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        public async Task<VaultsList> GetVaultsList()
        {
            try
            {
                var response = await HttpClient.GetAsync(VaultsUrl).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                return JsonConvert.DeserializeObject<VaultsList>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        public Task<TokenResponse> CreateAccessTokenUsingRefreshToken(string refreshToken)
        {
            return PostFormAsync<TokenResponse>(SecretServerClient.OAuth2Vault, new[]
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("refresh_token", refreshToken)
            }, false);
        }

        private async Task<T> PostFormAsync<T>(string url, IEnumerable<KeyValuePair<string, string>> form, bool errorInBody)
        {
            try
            {
                var response = await HttpClient.PostAsync(url, new FormUrlEncodedContent(form.ToList())).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode && !(errorInBody && response.StatusCode == HttpStatusCode.BadRequest))
                {
                    await ProcessTokenErrorResponse(response).ConfigureAwait(false);
                }

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }
    }
}
