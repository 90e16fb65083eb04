/*
 * Wraps secret-related calls to the Secret Server REST API over the HttpClient from the base
 * class: restricting access on a secret, preparing a launcher, creating and updating access
 * requests, and saving a user setting. Each method serializes its argument to JSON with Newtonsoft
 * and sends it with POST or PUT. The URL is built from SecretServerApiEndpoints constants. A
 * failed status goes to ProcessRequestErrorResponse before the body is read, except a 400 in
 * RestrictAccessToSecret. The body is then deserialized into the return type. The methods keep no
 * state of their own beyond the shared HttpClient, so no call order is required.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.SecretServer.Converters;
using Dratanor.ConnectionManager.SecretServer.Metadata;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.WebPasswords.Common.Constants;
using DryIoc;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using static Dratanor.ConnectionManager.SecretServer.Constants.ApiConstants;
using static Dratanor.ConnectionManager.SecretServer.Constants.SecretServerConstants;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {
        /// <summary>
        /// The result is a pair. When the body parses as a JSON boolean, the first item is that
        /// boolean and the second is null. Otherwise the first item is false and the second holds
        /// error details. The secret id sits between the secrets path and the restrict suffix, for
        /// example Secrets/42 followed by the suffix.
        /// </summary>
        public async Task<Tuple<bool, BadRequestResponse>> RestrictAccessToSecret(SecretRestrictedArgs restrictSecret, string secretId)
        {
            try
            {
                StringContent content = new(JsonConvert.SerializeObject(restrictSecret), Encoding.UTF8, MediaTypeNames.Application.Json);
                HttpResponseMessage response = await HttpClient.PostAsync($"{SecretServerApiEndpoints.Secrets}/{secretId}{SecretServerApiEndpoints.RestrictAccessToSecretsSuffix}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // A 400 response skips ProcessRequestErrorResponse. Its body is read as a
                    // BadRequestResponse and returned with false, so callers get the server's
                    // validation details as data.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var badReq = JsonConvert.DeserializeObject<BadRequestResponse>(errorContent);
                        return Tuple.Create(false, badReq);
                    }
                    else
                    {
                        await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                    }
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A successful body is expected to be a bare JSON boolean. If that parse fails,
                // the body is read as an array of UndocumentedSecretResponse, and only the first
                // element's code and message are copied. An empty array or any other shape throws
                // here, and the outer catch handles it.
                try
                {
                    return Tuple.Create(JsonConvert.DeserializeObject<bool>(responseString), null as BadRequestResponse);
                }
                catch
                {
                    var undocumentedResponse = JsonConvert.DeserializeObject<UndocumentedSecretResponse[]>(responseString)[0];
                    var badReqResponse = new BadRequestResponse { ErrorCode = undocumentedResponse.code, Message = undocumentedResponse.message };
                    return Tuple.Create(false, badReqResponse);
                }
            }
            catch (Exception exc)
            {
                // What is thrown is whatever ProcessException returns for the caught exception, so
                // callers see its result rather than the raw HttpClient or Json.NET exception.
                throw ProcessException(exc);
            }
        }

        public async Task<PrepareLauncherResult> PrepareSecretLauncher(LaunchSecretArgs launchSecretArgs)
        {
            try
            {
                // Only these four values are copied into the request, and LauncherId is sent as
                // LauncherTypeId. Any other data on LaunchSecretArgs does not reach the server.
                var postObj = JsonConvert.SerializeObject(new PrepareLauncherSecretArgs
                {
                    LauncherTypeId = launchSecretArgs.LauncherId,
                    PromptFieldValue = launchSecretArgs.PromptFieldValue,
                    SecretId = launchSecretArgs.SecretId,
                    SiteId = launchSecretArgs.SiteId
                });
                StringContent content = new(postObj, Encoding.UTF8, MediaTypeNames.Application.Json);
                HttpResponseMessage response = await HttpClient.PostAsync($"{SecretServerApiEndpoints.Secrets}{SecretServerApiEndpoints.PrepareSecretLauncherSuffix}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<PrepareLauncherResult>(responseString);
            }
            catch (Exception exc)
            {
                throw ProcessException(exc);
            }
        }

        /// <summary>
        /// Creating an access request posts to the same endpoint that UpdateSecretAccess sends a
        /// PUT to, so only the HTTP verb tells the two operations apart.
        /// </summary>
        public async Task<SecretAccessModel> CreateSecretAccess(SecretAccessCreateArgs accessRequest)
        {
            try
            {
                StringContent content = new(JsonConvert.SerializeObject(accessRequest), Encoding.UTF8, MediaTypeNames.Application.Json);
                HttpResponseMessage response = await HttpClient.PostAsync($"{SecretServerApiEndpoints.Secrets}{SecretServerApiEndpoints.AccessRequestSuffix}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<SecretAccessModel>(responseString);
            }
            catch (Exception exc)
            {
                throw ProcessException(exc);
            }
        }

        /// <summary>
        /// This method has no try/catch, unlike the others. Exceptions from the request or from
        /// deserialization reach the caller without passing through ProcessException.
        /// </summary>
        public async Task<UserSetting> SetShareSecretPersonalSettings(SetUserSetting request)
        {
            StringContent content = new(JsonConvert.SerializeObject(request), Encoding.UTF8, MediaTypeNames.Application.Json);
            HttpResponseMessage response = await HttpClient.PostAsync($"{SecretServerApiEndpoints.Secrets}{SecretServerApiEndpoints.UserSettings}", content).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                await ProcessRequestErrorResponse(response).ConfigureAwait(false);
            }

            var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<UserSetting>(responseString);
        }

        /// <summary>
        /// Uses PUT on the access-request endpoint and returns an action result model rather than
        /// the SecretAccessModel that creation returns.
        /// </summary>
        public async Task<SecretAccessActionResultModel> UpdateSecretAccess(SecretAccessUpdateArgs secretAccessUpdateArgs)
        {
            try
            {
                StringContent content = new(JsonConvert.SerializeObject(secretAccessUpdateArgs), Encoding.UTF8, MediaTypeNames.Application.Json);
                HttpResponseMessage response = await HttpClient.PutAsync($"{SecretServerApiEndpoints.Secrets}{SecretServerApiEndpoints.AccessRequestSuffix}", content).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<SecretAccessActionResultModel>(responseString);
            }
            catch (Exception exc)
            {
                throw ProcessException(exc);
            }
        }
    }
}
