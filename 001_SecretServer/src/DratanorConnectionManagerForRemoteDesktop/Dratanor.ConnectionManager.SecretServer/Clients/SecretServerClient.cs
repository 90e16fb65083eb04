/*
 * Reads folders, launcher connections and license data from the Secret Server REST API through the
 * shared HttpClient, deserializing the JSON bodies with Newtonsoft. Non-success responses go to
 * ProcessRequestErrorResponse before the body is read, and GetFolders and GetLicenseInfo pass any
 * exception through ProcessException before rethrowing. Launcher reads page through the API until
 * it reports no next page, then AutoMapper converts the records to SecretLauncher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
    {
        /// <summary>
        /// Fetches a single page whose position comes from request.Offset and request.PageSize. For
        /// example, parentId "7", Offset 0 and PageSize 50 requests
        /// filter.parentFolderId=7&amp;paging.skip=0&amp;paging.take=50.
        /// </summary>
        public async Task<IEnumerable<FolderSummary>> GetFolders(string parentId, GetEntitiesRequest request)
        {
            var folders = new List<FolderSummary>();
            var offset = 0;
            string endpointFilter;
            try
            {
                PagingOfFolderSummary result = null;

                // Without a parent id, the parent filter is dropped and active folders at any
                // level are requested.
                endpointFilter = parentId != null
                    ? $"/api/v2/folders?filter.isActive=true&filter.parentFolderId={parentId}&sortBy=folderName&paging.skip={request.Offset}&paging.take={request.PageSize}"
                    : $"/api/v2/folders?filter.isActive=true&sortBy=folderName&paging.skip={request.Offset}&paging.take={request.PageSize}";
                var response = await HttpClient.GetAsync(endpointFilter).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                result = JsonConvert.DeserializeObject<PagingOfFolderSummary>(
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false));

                folders.AddRange(result.Records);

                offset = offset + ItemsBatchSize;
                response = null;
            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
            // With a parent id, records are filtered again on the client, comparing
            // ParentFolderId's string form with parentId.
            return parentId != null ? folders.Where(x => x.ParentFolderId.ToString() == parentId) : folders;
        }
        public async Task<IEnumerable<SecretLauncher>> GetSecretLaunchers(string secretId)
        {
            // Only a version of exactly 2 selects the v2 endpoint; null or any other value falls
            // back to v1.
            if (GetSecretLaunchersMethodVersion.GetValueOrDefault() == 2)
            {
                var launcherConfigurationsV2 = await GetLaunchersV2(secretId).ConfigureAwait(false);
                return mapper.Map<IEnumerable<SecretLauncher>>(launcherConfigurationsV2);
            }

            var launcherConfigurations = await GetLaunchersV1(secretId).ConfigureAwait(false);
            return mapper.Map<IEnumerable<SecretLauncher>>(launcherConfigurations);
        }

        /// <summary>
        /// Uses the v1 paging parameters filter.skip and filter.take, and the lowercase records and
        /// hasNext fields.
        /// </summary>
        private async Task<List<LauncherRecord>> GetLaunchersV1(string secretId)
        {
            var launchers = new List<LauncherRecord>();
            var offset = 0;

            do
            {
                var endpointFilter = $"/api/v1/secrets/{secretId}/launcher-connections?filter.skip={offset}&filter.take={ItemsBatchSize}";
                var result = await GetPagedContentAsync<LaunchersResponse>(endpointFilter).ConfigureAwait(false);
                // A page with null records adds nothing but still advances the offset.
                if (result.records != null)
                    launchers.AddRange(result.records);
                // With a batch size of 10, successive requests skip 0, 10, 20 and so on until
                // hasNext is false.
                offset = offset + ItemsBatchSize;

                if (!result.hasNext)
                    break;

            } while (true);

            return launchers;
        }

        /// <summary>
        /// Uses the v2 parameters paging.skip and paging.take.
        /// </summary>
        private async Task<List<LauncherDetailsV2>> GetLaunchersV2(string secretId)
        {
            var launchers = new List<LauncherDetailsV2>();
            var offset = 0;

            do
            {
                var endpointFilter = $"/api/v2/secrets/{secretId}/launcher-connections?paging.skip={offset}&paging.take={ItemsBatchSize}";
                var result = await GetPagedContentAsync<PagingOfLauncherDetailsV2>(endpointFilter).ConfigureAwait(false);
                if (result.Records != null)
                    launchers.AddRange(result.Records);
                offset = offset + ItemsBatchSize;

                // A missing HasNext counts as false, so the loop stops after that page.
                if (!result.HasNext.GetValueOrDefault())
                    break;

            } while (true);

            return launchers;
        }

        /// <summary>
        /// Requests the endpoint held in LicenseInfo and returns the deserialized body.
        /// </summary>
        public async Task<LicenseResponse> GetLicenseInfo()
        {
            try
            {
                var response = await HttpClient.GetAsync(LicenseInfo).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                var result = JsonConvert.DeserializeObject<LicenseResponse>(
                    await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                response = null;
                return result;

            }
            catch (Exception e)
            {
                throw ProcessException(e);
            }
        }
    }

}
