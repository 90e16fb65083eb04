/*
 * Part of a client that calls the Secret Server REST API through the shared HttpClient: it
 * searches and pages secret summaries, reads a user setting and the server version, launches a
 * secret and changes a secret's restricted flag. Each call sends a GET, POST or PUT, passes a
 * non-success response to ProcessRequestErrorResponse and reads the body with Newtonsoft.Json only
 * if that call returns. All methods except GetUserSettings route any exception through
 * ProcessException and throw what it returns. GetServerVersion also keeps the parsed version in
 * the ssVersion field.
 */
using Dratanor.ConnectionManager.Common.Clients;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Extensions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Services;
using Dratanor.ConnectionManager.WebPasswords.Common.Helpers;
using System.Collections.Concurrent;
using AutoMapper;
using AutoMapper.Configuration;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models.Settings;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.NotificationCenter;
using Dratanor.ConnectionManager.SecureStrings.Secrets;
using Comparison = Dratanor.ConnectionManager.Common.Models.Comparison;
using SecretSummary = Dratanor.ConnectionManager.SecretServer.Models.SecretServer.SecretSummary;
using Dratanor.ConnectionManager.WebPasswords.Common.UserSecrets;
using Dratanor.ConnectionManager.WebPasswords.Common.Params;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    /// <summary>
    /// SecretServer Client - contains all methods to communicate with SecretServer API
    /// </summary>
    internal partial class SecretServerClient
        : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {

        /// <summary>
        /// Fetches one page of summaries for a folder, filter and sort, and returns the page's
        /// records together with the server's total count across all pages.
        /// </summary>
        private async Task<Tuple<List<SecretSummary>, int>> SearchSecretsAsyncInternal(GetEntitiesRequest request, int skip, int take)
        {
            var secrets = new List<SecretSummary>();
            var total = 0;
            try
            {
                //SS 11.4 and above might through if request length is > 2200 chars. SS 11.6 does not achieve the request with length > 2048 chars.
                var parentFolderId = ((SecretRepositoryEntity)request.Folder)?.Id;

                // With several templates allowed and given, the query starts with "cid=" so the
                // template filter can follow; otherwise it starts with an empty folderId filter.
                var templates = IsSearchSecretsByMultipleTemplatesAllowed && request.TemplatesList != null && request.TemplatesList.Length > 0 ? $"{RestApiPagingResource}q=true&cid=" : $"{RestApiPagingResource}q=true&filter.folderId=";
                var sortDirection = request.SortDirection == Comparison.Ascending ? "ASC" : "DESC";
                var filter = GetFilter(request);
                var filterByTemplates = IsSearchSecretsByMultipleTemplatesAllowed ? GetFilterByTemplate(request) : string.Empty;
                var url = GetSecretsPageUrl(templates, parentFolderId, filter, filterByTemplates, request.SortColumn, sortDirection, skip, take, request.IncludeSubfolders);

                // A URL over 2000 characters is rebuilt the same way but with an empty template
                // filter, so that page is no longer narrowed by the template list while folder,
                // text filter, sort and paging stay.
                if (url.Length > 2000)
                {
                    var newUrl = GetSecretsPageUrl(templates, parentFolderId, filter, string.Empty, request.SortColumn, sortDirection, skip, take, request.IncludeSubfolders);

                    url = newUrl;
                }

                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    // Execution reaches the body read below only if this call returns rather than
                    // throws.
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var restSummary = JsonConvert.DeserializeObject<PagingOfSecretSummary>(result);
                // A missing Total becomes 0, so callers get 0 rather than null.
                total = restSummary.Total.GetValueOrDefault();
                secrets.AddRange(restSummary.Records);
            }
            catch (Exception ex)
            {
                // This also covers errors raised by ProcessRequestErrorResponse and failed
                // deserialization; what is thrown is whatever ProcessException returns.
                throw ProcessException(ex);
            }
            return new Tuple<List<SecretSummary>, int>(secrets, total);
        }

        /// <summary>
        /// Loads every summary for each template id, with one concurrent paging task per template,
        /// and merges all pages into one list. An empty array gives an empty list; a summary that
        /// matches two templates is added twice, since nothing removes duplicates. The order of the
        /// list depends on which task finishes a page first.
        /// </summary>
        public async Task<IEnumerable<SecretSummary>> SearchSecretsByTemplatesAsync(string[] templates)
        {
            try
            {
                var secrets = new List<SecretSummary>();

                var parentTasks = new List<Task>();

                foreach (var template in templates)
                {
                    parentTasks.Add(Task.Run(async () =>
                    {
                        var skip = 0;
                        // Pages hold 1000 records; skip moves by the same amount.
                        var take = 1000;
                        int? total = 0;

                        do
                        {
                            var response = await HttpClient.GetAsync(
                                $"{RestApiPagingResource}?filter.manageCOnly=false&filter.unrestrictedCOnly=false&q=true&filter.includeRestricted=false&filter.includeInactive=false&take={take}&skip={skip}&cid={template}&sortBy=name&sortOrder=ASC&filter.folderId=");

                            if (!response.IsSuccessStatusCode)
                            {
                                await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                            }

                            var restSummary = JsonConvert.DeserializeObject<PagingOfSecretSummary>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                            // The tasks run in parallel and List is not thread-safe, so each
                            // AddRange is done under a lock on the shared list.
                            lock (secrets)
                            {
                                secrets.AddRange(restSummary.Records);
                            }
                            // The total is read from each page, so the loop follows the server's
                            // latest count.
                            total = restSummary.Total;

                            skip += 1000;
                        } while (skip < total);
                    }));
                }

                // The first failure in any template task comes back out of this await and reaches
                // the catch below.
                await Task.WhenAll(parentTasks).ConfigureAwait(false);
                return secrets;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Unlike the other calls, this one has no catch, so exceptions reach the caller without
        /// passing through ProcessException.
        /// </summary>
        public async Task<UserSetting> GetUserSettings(string settingCode)
        {
            var response = await HttpClient.GetAsync($"/usersettings-actions/{settingCode}").ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                await ProcessRequestErrorResponse(response).ConfigureAwait(false);
            }
            var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var userSetting = JsonConvert.DeserializeObject<UserSetting>(result);

            return userSetting;
        }

        public async Task<VersionResponse> GetServerVersion()
        {
            VersionResponse result = null;
            try
            {
                var response = await HttpClient.GetAsync(SecretServerApiAssembly).ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var responseResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                result = JsonConvert.DeserializeObject<VersionResponse>(responseResult);

                // ssVersion is only replaced when the response includes a version string; a string
                // that Version cannot parse throws and is handled by the catch.
                if (result is not null && result.model?.version is not null)
                {
                    ssVersion = new Version(result.model.version);
                }
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
            return result;
        }

        public async Task<LaunchedSecretRecord> LaunchSecret(LaunchSecretArgs launchSecretArgs)
        {
            try
            {
                var jsonArgs = new StringContent(JsonConvert.SerializeObject(launchSecretArgs), Encoding.UTF8, "application/json");

                var response = await HttpClient.PostAsync("/secrets-launcher", jsonArgs).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var responseResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                var result = JsonConvert.DeserializeObject<LaunchSecretSesponse>(responseResult);

                // Only the model part of the response is returned to the caller.
                return result.model;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }

        /// <summary>
        /// Returns (true, null) on success, or (false, parsed error) on a 400 response. For any
        /// other status, a null result can only come back if ProcessRequestErrorResponse returns
        /// without throwing.
        /// </summary>
        public async Task<Tuple<bool, BadRequestResponse>> RestrictSecret(string secretId, SecretRestrictedArgs restrictSecret)
        {
            try
            {
                var jsonArgs = new StringContent(JsonConvert.SerializeObject(restrictSecret), Encoding.UTF8, "application/json");

                var response = await HttpClient.PutAsync(SecretServerApiSecrets + $"/{secretId}", jsonArgs).ConfigureAwait(false);

                // The body is read before the status check because the 400 branch needs it to
                // build the error.
                var responseResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                    return new Tuple<bool, BadRequestResponse>(true, null);

                if (((int)response.StatusCode) == 400)
                {
                    //Log SS error message to file
                    var error = JsonConvert.DeserializeObject<BadRequestResponse>(responseResult);
                    // The log line records the secret id, the requested flag, and the server's
                    // error code and message.
                    string forLog = $"SecretId: {secretId}, SetRestricted: {restrictSecret.IsRestricted}, Error: Code - {error.errorCode}; Message - {error.message}";
                    _logHelper.Log($"[SecretServerClient.RestrictSecret] {forLog}");

                    return new Tuple<bool, BadRequestResponse>(false, JsonConvert.DeserializeObject<BadRequestResponse>(responseResult));
                }

                await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                return null;
            }
            catch (Exception ex)
            {
                throw ProcessException(ex);
            }
        }
    }
}
