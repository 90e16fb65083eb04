using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Result;
using Dratanor.ConnectionManager.SecretServer.Settings;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    /// <summary>
    /// The request helpers the two fullest parts of SecretServerClient call.
    /// </summary>
    internal partial class SecretServerClient
    {
        public const string HttpHeaderValueJson = "application/json";

        private readonly ApiSettings apiSettings = new ApiSettings();
        private readonly ApiSettings apiV2Settings = new ApiSettings();

        private async Task<T> PerformGetRequestAsync<T>(string url, JsonSerializerSettings settings, bool showException = true)
        {
            try
            {
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    if (!showException)
                    {
                        return default;
                    }

                    await ProcessErrorResponse(response).ConfigureAwait(false);
                }

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), settings);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        private Task<T> PerformPostRequestAsync<T>(string url, object body, JsonSerializerSettings settings)
        {
            return SendRequestAsync<T>(HttpMethod.Post, url, body, settings);
        }

        private Task<TResult> PerformPutRequestAsync<TRequest, TResult>(string url, TRequest body, JsonSerializerSettings settings)
        {
            return SendRequestAsync<TResult>(HttpMethod.Put, url, body, settings);
        }

        private async Task<T> SendRequestAsync<T>(HttpMethod method, string url, object body, JsonSerializerSettings settings)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(body, settings), Encoding.UTF8, HttpHeaderValueJson);
                var response = method == HttpMethod.Put
                    ? await HttpClient.PutAsync(url, content).ConfigureAwait(false)
                    : await HttpClient.PostAsync(url, content).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessErrorResponse(response).ConfigureAwait(false);
                }

                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), settings);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        /// <summary>A 400 answer becomes an HttpRequestError with the server's error; the others as the base class maps them.</summary>
        private async Task ProcessErrorResponse(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.BadRequest)
            {
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                BadRequestResponse badRequest = null;
                try
                {
                    badRequest = JsonConvert.DeserializeObject<BadRequestResponse>(content);
                }
                catch (JsonException)
                {
                }

                throw new HttpRequestError(response.StatusCode, badRequest ?? new BadRequestResponse { Message = "Service returned bad request" });
            }

            await ProcessRequestErrorResponse(response).ConfigureAwait(false);
        }

        private async Task<byte[]> DownloadFile(string url)
        {
            try
            {
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessErrorResponse(response).ConfigureAwait(false);
                }

                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }

        private static string GetTemplatesFilter(string[] templates)
        {
            var filter = new StringBuilder();
            for (var i = 0; templates != null && i < templates.Length; ++i)
            {
                filter.Append($"&filter.secretTemplateName[{i}]={Uri.EscapeDataString(templates[i])}");
            }

            return filter.ToString();
        }

        private Task<FolderListResult> GetFolderSummaries(string url)
        {
            return PerformGetRequestAsync<FolderListResult>(url, jsonSerializerSettings);
        }

        private Task<FolderSummary> GetFolderSummary(string folderId)
        {
            return GetFolder(folderId);
        }

        private Task<FolderListResult> PostFolderSummary(string url, FolderSummary folder)
        {
            return PerformPostRequestAsync<FolderListResult>(url, folder, jsonSerializerSettings);
        }

        private Task<ApiResponse> GetTenantSettings()
        {
            return PerformGetRequestAsync<ApiResponse>(apiSettings.BuildUrl(ApiUrl, "configuration/tenant").ToString(), jsonSerializerSettings, false);
        }

        private void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
        {
            log.LogWarning("Secret field could not be read: {error}", args.ErrorContext.Error.Message);
            args.ErrorContext.Handled = true;
        }
    }
}
