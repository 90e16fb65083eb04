/*
 * Wraps the Secret Server REST API: each public method builds a relative URL under api/v1 (api/v2
 * only for launchers) with BuildUrl and sends it through the inherited
 * PerformGet/Put/PostRequestAsync helpers, all using one shared set of JSON settings. The folder,
 * secret and shared-secret listings fetch pages in a loop, advancing skip until a short or empty
 * page, or the server's total, ends the loop. GetVersion stores the server version in ssVersion,
 * and the version-gated properties read it, so call GetVersion first; until then they report an
 * older or unknown server. Launcher lookups go through GetPagedContentAsync, which turns request
 * failures into empty results instead of exceptions.
 */
using AutoMapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static Dratanor.ConnectionManager.SecretServer.Constants.SecretServerVersion;
using System.Security.Cryptography;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using ApiResponse = Dratanor.ConnectionManager.SecretServer.Models.SecretServer.ApiResponse;
using Dratanor.ConnectionManager.SecretServer.Models;
using System.Diagnostics.CodeAnalysis;
using Dratanor.ConnectionManager.SecretServer.Rest.Models;
using Dratanor.ConnectionManager.SecretServer.Settings;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Result;


namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>,ISecretServerClient
    {
        /// <summary>
        /// Converts both V1 and V2 launcher records to SecretLauncher in GetLaunchers.
        /// </summary>
        private readonly IMapper mapper;
        /// <summary>
        /// Server version recorded by GetVersion; null until that call returns a version string,
        /// and every version-gated property treats null as unsupported.
        /// </summary>
        private Version ssVersion;
        /// <summary>
        /// Page size for GetSecrets; each request asks for up to 1000 secrets.
        /// </summary>
        private const int ItemsBatchSize = 1000;
        /// <summary>
        /// Page size for GetFolders, which stops once the collected count is not an exact multiple
        /// of this value, so exactly 10000 children cost one extra, empty request.
        /// </summary>
        private const int FoldersBatchSize = 10000;
        private const int SharedSecretsBatchSize = 10000;
        /// <summary>
        /// Relative API roots passed to BuildUrl; the v2 root is used only for the launcher lookup,
        /// through apiV2Settings.
        /// </summary>
        private const string ApiUrl = "api/v1";
        private const string ApiV2Url = "api/v2";
        private const string InternalUrl = "internals";
        /// <summary>
        /// Path segment for the favorites endpoint, giving secrets/favoriteFolders.
        /// </summary>
        private const string FavoriteFoldersSettingCode = "favoriteFolders";
        public const string Health = "health";
        public const string Healthcheck = "healthcheck.aspx";
        public const string OAuth2 = "ouath2/token/secretserver";
        public const string OAuth2Vault = "ouath2/token/vaultbroker";

        /// <summary>
        /// The logger is created for this client type and stored in the inherited log field; the
        /// mapper is kept for launcher mapping.
        /// </summary>
        public SecretServerClient(ILoggerFactory logProvider, IMapper mapper)
        {
            log = logProvider.CreateLogger<SecretServerClient>();
            this.mapper = mapper;
        }

        /// <summary>
        /// Shared by every request: enums travel as their names rather than numbers, dates as ISO
        /// 8601, no $type metadata is written or read, and null properties are left out of outgoing
        /// bodies.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings =
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.None,
                NullValueHandling = NullValueHandling.Ignore
            };

        /// <summary>
        /// True only when GetVersion has recorded a version at or above
        /// MinimumVersionSupportsNewTemplatesMethod; false before GetVersion runs.
        /// </summary>
        private bool IsNewVersionTemplatesMethodAllowed
        {
            get
            {
                if (ssVersion != null)
                    return ssVersion >= SecretServerVersion.MinimumVersionSupportsNewTemplatesMethod;
                return false;
            }
        }

        /// <summary>
        /// True only when the recorded version is at least SupportsSecretSearchByMultipleTemplates;
        /// an unknown version counts as unsupported.
        /// </summary>
        private bool IsSearchSecretsByMultipleTemplatesAllowed
        {
            get
            {
                if (ssVersion != null)
                {
                    return ssVersion >= SecretServerVersion.SupportsSecretSearchByMultipleTemplates;
                }

                return false;
            }
        }

        /// <summary>
        /// Yields 2 when the server is at least MinimumVersionSupportsGetSecretLaunchersV2, 1 for
        /// older servers, and null when the version is unknown; GetLaunchers then falls back to V1
        /// because the list stays empty.
        /// </summary>
        private int? GetSecretLaunchersMethodVersion
        {
            get
            {
                if (ssVersion == null)
                {
                    return null;
                }

                return (ssVersion) >= SecretServerVersion.MinimumVersionSupportsGetSecretLaunchersV2 ? 2 : 1;
            }
        }

        public async Task<CurrentUserModel> GetCurrentUser()
        {
            // Fetches the signed-in account's profile from users/current.
            var url = apiSettings.BuildUrl(ApiUrl, "users/current").ToString();

            var result = await PerformGetRequestAsync<CurrentUserModel>(url, jsonSerializerSettings);

            return result;
        }

        public async Task<VersionResponse> GetVersion()
        {
            var url = apiSettings.BuildUrl(ApiUrl, "version").ToString();

            var result = await PerformGetRequestAsync<VersionResponse>(url, jsonSerializerSettings);
            // Caches the version for the gated properties. A missing model or version leaves
            // ssVersion null; a string such as 10.9.33 becomes Version 10.9.33, and a string
            // Version cannot parse throws here.
            ssVersion = result?.model?.version is null ? null : new Version(result.model.version);

            return result;
        }

        public async Task<LicenseResponse> GetLicense()
        {
            var url = apiSettings.BuildUrl(ApiUrl, "licenses").ToString();

            var result = await PerformGetRequestAsync<LicenseResponse>(url, jsonSerializerSettings);

            return result;
        }

        /// <summary>
        /// Collects every direct child folder of parentId in pages of FoldersBatchSize. skip grows
        /// by the batch size each round, and the loop continues only while the collected count
        /// equals skip, that is, while every page so far was full. Example: pages of 10000 then
        /// 3200 give 13200 against a skip of 20000, so the loop ends.
        /// </summary>
        public async Task<IEnumerable<FolderSummary>> GetFolders(string parentId)
        {
            var isFolders = true;
            var folders = new List<FolderSummary>();
            var skip = 0;

            while (isFolders)
            {
                folders.AddRange(await GetFoldersPage(parentId, new GetEntitiesRequest { PageSize = FoldersBatchSize, Offset = skip }));
                skip += FoldersBatchSize;
                isFolders = folders.Count == skip;
            }

            return folders;
        }

        public async Task<IEnumerable<FolderSummary>> GetFoldersPage(string parentId, GetEntitiesRequest request)
        {
            // Asks for one level only, sorted by folder name; the search text is escaped and an
            // absent filter becomes an empty searchText, while parentId is inserted as given.
            var url = apiSettings.BuildUrl(ApiUrl, $"folders?filter.parentFolderId={parentId}&" + $"filter.searchText={Uri.EscapeDataString(request.FilterText ?? string.Empty)}&" + $"skip={request.Offset}&" + $"take={request.PageSize}&" + $"sortBy=folderName&" + $"includeSubfolders=false").ToString();

            // GetPagedContentAsync returns null instead of throwing when the request fails.
            var folders = await GetPagedContentAsync<FolderSearchResult>(url);

            return folders.Records;
        }

        /// <summary>
        /// Pages through one folder's secrets. Unlike GetFolders, it advances skip by the records
        /// actually returned and stops on an empty page or once the count reaches the server's
        /// total. Example: a total of 2500 gives pages of 1000, 1000 and 500; after the third, 2500
        /// is not below 2500 and the loop ends.
        /// </summary>
        public async Task<IEnumerable<SecretSummary>> GetSecrets(string parentId)
        {
            var isSecrets = true;
            var folders = new List<SecretSummary>();
            var skip = 0;

            while (isSecrets)
            {
                // Only the folder is set on the request; search, template and sort settings come
                // from GetEntitiesRequest's defaults.
                var page = await GetSecretsPage(new GetEntitiesRequest { Folder = new SecretFolder { Id = parentId } }, skip, ItemsBatchSize);
                folders.AddRange(page.Item1);
                skip += page.Item1.Count;
                isSecrets = page.Item1.Count > 0 && folders.Count < page.Item2;
            }

            return folders;
        }

        public async Task<IEnumerable<SecretSummary>> GetFavoriteSecrets()
        {
            // Reads the current user's favorite secrets as a plain list, with no paging.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{FavoriteFoldersSettingCode}").ToString();

            var secrets = await PerformGetRequestAsync<List<SecretSummary>>(url, jsonSerializerSettings);

            return secrets;
        }

        /// <summary>
        /// Sends secretId and the desired flag as a PUT body; the server's boolean reply is wrapped
        /// in a one-item tuple.
        /// </summary>
        public async Task<Tuple<bool>> FavoriteSecret(string secretId, bool isFavorite)
        {
            var url = apiSettings.BuildUrl(ApiUrl, "secrets/favorite").ToString();

            var requestModel = new { secretId = secretId, isFavorite = isFavorite };

            var result = await PerformPutRequestAsync<object, bool>(url, requestModel, jsonSerializerSettings);

            return new Tuple<bool>(result);
        }

        /// <summary>
        /// Fetches one page and returns it with the server's total count, which callers compare
        /// against to decide whether to ask for more.
        /// </summary>
        public async Task<Tuple<List<SecretSummary>, int>> GetSecretsPage(GetEntitiesRequest request, int skip, int take)
        {
            // Folder id, search and restriction filters, template filter, sort and paging all go
            // into the query; any direction other than Ascending is sent as DESC.
            var url = apiSettings.BuildUrl(ApiUrl, GetSecretsPageUrl("secrets", request.Folder?.Id, GetFilter(request), GetFilterByTemplate(request), request.SortColumn, request.SortDirection == System.ComponentModel.ListSortDirection.Ascending ? "ASC" : "DESC", skip, take, request.IncludeSubfolders)).ToString();

            var content = await PerformGetRequestAsync<SecretRecordModel>(url, jsonSerializerSettings);
            var page = content.Records.Select(x =>
            {
                // Folder paths arrive URL-encoded; after decoding, spaces around each backslash
                // are removed, so Root%20%5C%20Team becomes "Root \ Team" and then "Root\Team".
                // The record is changed in place and returned.
                x.FolderPath = Regex.Replace(@Uri.UnescapeDataString(x.FolderPath), @" *\\ *", @"\");

                return x;
            }).ToList();

            return new Tuple<List<SecretSummary>, int>(page, content.Total);
        }

        /// <summary>
        /// Builds the query path for secret searches. filter and filterByTemplates are appended
        /// directly, so each must be empty or start with '&amp;'. A null parentId or sortColumn
        /// leaves that parameter empty, includeSubfolders is written as True or False, and only
        /// active secrets are requested.
        /// </summary>
        private string GetSecretsPageUrl(
            string api,
            string parentId,
            string filter,
            string filterByTemplates,
            string sortColumn,
            string sort,
            int skip,
            int take,
            bool includeSubfolders)
        {
            return $"{api}?filter.folderId={parentId}"
                + $"{filter}"
                + $"{filterByTemplates}"
                + $"&sortBy={sortColumn}"
                + $"&sortDirection={sort}"
                + $"&filter.includeActive=true&"
                + $"skip={skip}&"
                + $"take={take}&"
                + $"filter.includeSubFolders={includeSubfolders}";
        }

        /// <summary>
        /// Returns extra query parameters, each starting with '&amp;', or an empty string when none
        /// apply. Search text is escaped, restricted secrets are excluded when only shared ones are
        /// wanted, and a template id on a SecretServerEntityConnectionType adds a single-template
        /// filter.
        /// </summary>
        private string GetFilter(GetEntitiesRequest request)
        {
            string filter = string.IsNullOrWhiteSpace(request.FilterText) ? "" : "&filter.searchText=" + Uri.EscapeDataString(request.FilterText);

            if (request.ReturnOnlySharedSecrets)
                filter += "&filter.includeRestricted=false";

            var connectionType = request.ConnectionType as SecretServerEntityConnectionType;

            if (connectionType != null)
            {
                if (!string.IsNullOrEmpty(connectionType.TemplateId))
                {
                    filter += "&filter.secretTemplateId=" + connectionType.TemplateId;
                }
            }

            return (filter);
        }

        /// <summary>
        /// Adds indexed template-name parameters only when not all templates are requested and no
        /// template id was already filtered by GetFilter, so the two template filters never both
        /// apply. Example: TemplatesList {"A","B"} gives
        /// &amp;filter.secretTemplateName[0]=A&amp;filter.secretTemplateName[1]=B.
        /// </summary>
        private static string GetFilterByTemplate(GetEntitiesRequest request)
        {
            string filterByTemplate = string.Empty;
            if (!request.LoadAllTemplates)
            {
                var connectionType = request.ConnectionType as SecretServerEntityConnectionType;

                if (connectionType == null || string.IsNullOrEmpty(connectionType.TemplateId))
                {
                    for (int i = 0; i < request.TemplatesList.Length; ++i)
                    {
                        filterByTemplate += $"&filter.secretTemplateName[{i}]={request.TemplatesList[i]}";
                    }
                }
            }

            return filterByTemplate;
        }

        /// <summary>
        /// Lists secrets with restricted ones excluded for the given templates: it requests folder
        /// id -1 without subfolders or sort, in pages of SharedSecretsBatchSize, and
        /// GetSharedSecretsUrl appends includeRestricted=false. The loop advances by the records
        /// returned and ends on an empty page or when skip reaches the total.
        /// </summary>
        public async Task<IEnumerable<SecretSummary>> GetSharedSecrets(string[] templates)
        {
            var isSecrets = true;
            var folders = new List<SecretSummary>();
            var skip = 0;
            // The template filter is built once and reused for every page.
            var filterTemplates = GetTemplatesFilter(templates);
            while (isSecrets)
            {
                var url = GetSharedSecretsUrl(apiSettings.BuildUrl(ApiUrl,
                    GetSecretsPageUrl("secrets", "-1", "", filterTemplates, null, null, skip,
                        SharedSecretsBatchSize, false)).ToString(), filterTemplates);
                var content = await PerformGetRequestAsync<SecretRecordModel>(url, jsonSerializerSettings);
                skip += content.Records.Count;
                isSecrets = content.Records.Count > 0 && skip < content.Total;
                // Records are added after the stop check, so the final page is still kept.
                folders.AddRange(content.Records);
            }

            return folders;
        }

        private string GetSharedSecretsUrl(string baseUrl, string templatesFilter)
        {
            // Appends the restriction flag and the template filter to an already complete URL.
            return baseUrl + $"&filter.includeRestricted=false" + templatesFilter;
        }

        public async Task<FolderSummary> GetFolder(string id)
        {
            // Loads a single folder's details by id.
            var url = apiSettings.BuildUrl(ApiUrl, $"folders/{id}").ToString();

            return await PerformGetRequestAsync<FolderSummary>(url, jsonSerializerSettings);
        }

        /// <summary>
        /// Requests every template sorted by name ascending in one call, with no paging; the
        /// StringBuilder only yields ApiUrl.
        /// </summary>
        public async Task<IEnumerable<SecretTemplateRecord>> GetSecretTemplates()
        {
            var apiUrl = new StringBuilder().Append(ApiUrl).ToString();
            var apiSubUrl = "templates?sortBy=name&sortDirection=ASC";
            var fullApiPath = apiSettings.BuildUrl(apiUrl, apiSubUrl).ToString();
            var content = await PerformGetRequestAsync<SecretTemplateResponse>(fullApiPath, jsonSerializerSettings);
            return content.records;
        }

        public async Task<SecretInternalResponse> GetSecretInternalData(string secretId)
        {
            // Each flag asks the server to include that related data in the secret's internal
            // view.
            var url = apiSettings.BuildUrl(ApiUrl,
                $"secrets/{secretId}/internal" + $"?getVerifyCheckoutComment=true&" + $"getFileAttachments=true&" + $"getDocGenConfigFormActive=true&" + $"getOfflineAccess=true&" + $"getEmailTypes=true&" + $"getTicketSystems=true&" + $"getCustomScripts=true&" + $"getSecretAccessRequestReasonTypes=true&" + $"getGatewayTypes=true&" + $"getSecretAccessRequestTypes=true&getRpcInstances=true").ToString();

            return await PerformGetRequestAsync<SecretInternalResponse>(url, jsonSerializerSettings);
        }

        /// <summary>
        /// Throws a general Exception when the gateway-site request yields null, so callers get
        /// either a site list or an error.
        /// </summary>
        public async Task<IEnumerable<SiteSelection>> GetSecretInternalAdSites(string secretId, string launcherId)
        {
            var response = await GetSecretInternalAdSitesInternal<SecretAdSitesResponse>(secretId, launcherId);
            if (response == null)
            {
                throw new Exception("Cannot obtain Gateway List");
            }

            return response.Sites;
        }

        /// <summary>
        /// Requests sites with their default behavior but without per-site gateways; showException
        /// is passed to the request helper unchanged, and the public wrapper relies on its default
        /// of true.
        /// </summary>
        private async Task<T> GetSecretInternalAdSitesInternal<T>(string secretId, string launcherId,
            bool showException = true) where T : class
        {
            var url = apiSettings
                .BuildUrl(
                    ApiUrl,
                    $"secrets/{secretId}/gatewaysSites?launcherId={launcherId}&loadDefaultBehavior=true&loadSiteGateways=false"
                )
                .ToString();

            return await PerformGetRequestAsync<T>(url, jsonSerializerSettings, showException);
        }

        public async Task<List<CategorizedListSummary>> GetSecretFieldLists(string secretId, string fieldSlugName)
        {
            // Lists the categorized list entries attached to one field of the secret, addressed by
            // slug.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/field/{fieldSlugName}/lists")
                .ToString();

            return await PerformGetRequestAsync<List<CategorizedListSummary>>(url, jsonSerializerSettings);
        }

        /// <summary>
        /// Returns the raw bytes of a file field, addressed by its slug.
        /// </summary>
        public async Task<byte[]> DownloadSecretFieldFileBySlug(string secretId, string fieldSlugName)
        {
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/fields/{fieldSlugName}")
                .ToString();

            return await DownloadFile(url);
        }

        /// <summary>
        /// Chooses the launcher API from the cached server version. V2 is tried first when
        /// supported; V1 runs when the version says 1, when it is unknown (null matches neither
        /// branch but leaves the list empty), or when V2 returned nothing. Both kinds are mapped to
        /// SecretLauncher, so callers see one shape.
        /// </summary>
        public async Task<IEnumerable<SecretLauncher>> GetLaunchers(string secretId)
        {
            var result = new List<SecretLauncher>();
            var ssLauncherMethodVersion = GetSecretLaunchersMethodVersion;

            // only try new api if its supported
            if (ssLauncherMethodVersion == 2)
            {
                result.AddRange((await GetLaunchersV2(secretId)).Select(x => mapper.Map<SecretLauncher>(x)));
            }

            // version 2 not supported or returned nothing. Fall back to launchers 1 method
            if (ssLauncherMethodVersion == 1 || result.Count == 0)
            {
                result.AddRange((await GetLaunchersV1(secretId)).Select(x => mapper.Map<SecretLauncher>(x)));
            }

            return result;
        }

        private async Task<List<LauncherDetailsV2>> GetLaunchersV2(string secretId)
        {
            var url = apiV2Settings.BuildUrl(ApiV2Url,
                $"secrets/{secretId}/launcher" + "?" + "supportCustomLauncher=false" + "&" + "supportTemplateFilter=false" +
                "&" + "includeWindowsLaunchers=true" + "&" + "supportMobileLaunchers=true").ToString();

            // Failed requests and null bodies both become an empty list, which triggers the V1
            // fallback.
            return await GetPagedContentAsync<List<LauncherDetailsV2>>(url) ?? new List<LauncherDetailsV2>();
        }

        private async Task<List<LauncherRecord>> GetLaunchersV1(string secretId)
        {
            var url = apiSettings.BuildUrl(ApiUrl,
                $"secrets/{secretId}/launchers" + "?" + "includeCustom=false" + "&" + "includeBuiltIn=true" + "&" +
                "includeDisabled=false" + "&" + "loadDependencies=false" + "&" + "filter.includeWindowsLaunchers=true" +
                "&" + "filter.includeMobileLaunchers=true").ToString();

            var content = await GetPagedContentAsync<LaunchersResponse>(url);

            // A failed request or a missing records list becomes an empty list.
            return content?.records ?? new List<LauncherRecord>();
        }

        /// <summary>
        /// Wraps a GET so that any exception yields default(T), which is null for the reference
        /// types used here, instead of propagating; callers must handle null.
        /// </summary>
        private async Task<T> GetPagedContentAsync<T>(string url)
        {
            T content;
            try
            {
                content = await PerformGetRequestAsync<T>(url, jsonSerializerSettings);
            }
            catch (Exception)
            {
                content = default(T);
            }

            return content;
        }

        public async Task<IEnumerable<TicketSystemModel>> GetActiveTicketSystems()
        {
            // Fetches only active ticket systems.
            var url = apiSettings.BuildUrl(ApiUrl, "ticket-systems?" + "includeInActive=false").ToString();

            return await PerformGetRequestAsync<List<TicketSystemModel>>(url, jsonSerializerSettings);
        }

        /// <summary>
        /// Starts a launch through the async launcher endpoint, passing the prompt field value
        /// along with the launcher, site and gateway choices.
        /// </summary>
        public async Task<LaunchedSecretRecord> LaunchSecret(LaunchSecretArgs launchSecretArgs)
        {
            var url = apiSettings.BuildUrl(ApiUrl, "secret-launcher-async").ToString();
            var launcherRequest = new LauncherRequest(launchSecretArgs.SecretId, launchSecretArgs.ClientInstance,
                launchSecretArgs.Category, launchSecretArgs.LauncherId, launchSecretArgs.LauncherMethod,
                launchSecretArgs.SiteId, launchSecretArgs.GatewayId) { PromptFieldValue = launchSecretArgs.PromptFieldValue };

            return await PerformPostRequestAsync<LaunchedSecretRecord>(url, launcherRequest, jsonSerializerSettings);
        }

        /// <summary>
        /// Posts the same request as LaunchSecret but without a PromptFieldValue, and never throws:
        /// an HttpRequestError keeps its status code and bad-request body, and any other failure
        /// becomes a 500 result with no body.
        /// </summary>
        public async Task<PrepareLauncherResult> PrepareLauncherSession(LaunchSecretArgs launchSecretArgs)
        {
            var url = apiSettings.BuildUrl(ApiUrl, "secret-launcher-async").ToString();
            var launcherRequest = new LauncherRequest(launchSecretArgs.SecretId, launchSecretArgs.ClientInstance,
                launchSecretArgs.Category, launchSecretArgs.LauncherId, launchSecretArgs.LauncherMethod,
                launchSecretArgs.SiteId, launchSecretArgs.GatewayId);

            try
            {
                var result = await PerformPostRequestAsync<LaunchedSecretRecord>(url, launcherRequest, jsonSerializerSettings);
                return new PrepareLauncherResult(result);
            }
            catch (HttpRequestError e)
            {
                return PrepareLauncherResult.ErrorResult(e.Code, e.BadRequestResponse);
            }
            catch (Exception)
            {
                return PrepareLauncherResult.ErrorResult(HttpStatusCode.InternalServerError, null);
            }
        }
        
        /// <summary>
        /// The second tuple item is always null here.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> GetSecret(string secretId)
        {
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}").ToString();

            var result = await PerformGetRequestAsync<SecretModel>(url, jsonSerializerSettings);

            return new Tuple<SecretModel, BadRequestResponse>(result, null);
        }
        
        public async Task<SecretMfaChallengeResponce> GetSecretMfaData(string secretId)
        {
            // Asks for the offline MFA challenge tied to this secret.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/rpc/offline-mfa-challenge-async").ToString();

            var result = await PerformGetRequestAsync<SecretMfaChallengeResponce>(url, jsonSerializerSettings);
            return result;
        }


        /// <summary>
        /// Posts the access arguments to the stub endpoint; the error slot of the tuple is always
        /// null.
        /// </summary>
        public async Task<Tuple<SecretModel, BadRequestResponse>> GetRestrictedSecret(string secretId, SecretRestrictedArgs restrictSecret)
        {
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/stub").ToString();

            var result = await PerformPostRequestAsync<SecretModel>(url, restrictSecret, jsonSerializerSettings);

            return new Tuple<SecretModel, BadRequestResponse>(result, null);
        }

        /// <summary>
        /// PUTs the comment arguments and returns the server's boolean with a null error slot.
        /// </summary>
        public async Task<Tuple<bool, BadRequestResponse>> PostViewCommentSecret(string secretId, SecretRestrictedArgs restrictSecret)
        {
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/ViewCommentSecret").ToString();

            var result = await PerformPutRequestAsync<SecretRestrictedArgs, bool>(url, restrictSecret, jsonSerializerSettings);

            return new Tuple<bool, BadRequestResponse>(result, null);
        }

        public async Task<SecretAccessModel> RequestSecretAccess(SecretAccessCreateArgs accessRequest)
        {
            // Creates an access request for a secret from the given arguments.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/requestaccess").ToString();

            return await PerformPostRequestAsync<SecretAccessModel>(url, accessRequest, jsonSerializerSettings);
        }

        public async Task<IEnumerable<SecretAccessModel>> GetSecretAccessRequests(string secretId)
        {
            // Lists the access requests recorded for one secret.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/accessrequests").ToString();
            return await PerformGetRequestAsync<List<SecretAccessModel>>(url, jsonSerializerSettings);
        }

        public async Task<SecretAccessActionResultModel> UpdateSecretAccessRequest(SecretAccessUpdateArgs secretAccessUpdateArgs)
        {
            // Applies an action to existing access requests and returns the server's result.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/accessrequests/actions").ToString();

            return await PerformPostRequestAsync<SecretAccessActionResultModel>(url, secretAccessUpdateArgs, jsonSerializerSettings);
        }

        public async Task<SecretSummary> CheckinSecret(string secretId, SecretRestrictedArgs restrictSecret)
        {
            // Posts the restriction arguments to check the secret back in and returns its updated
            // summary.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/checkin").ToString();

            return await PerformPostRequestAsync<SecretSummary>(url, restrictSecret, jsonSerializerSettings);
        }

        public async Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(string secretId, SecretCheckOutExtensionModel extendCheckout)
        {
            // Posts the extension model to the checkout endpoint to lengthen an existing checkout.
            var url = apiSettings.BuildUrl(ApiUrl, $"secrets/{secretId}/checkout").ToString();

            return await PerformPostRequestAsync<SecretCheckOutExtensionResponse>(url, extendCheckout, jsonSerializerSettings);
        }
    }
}
