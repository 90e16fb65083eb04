/*
 * Reads Secret Server data for the standard user over its REST API: the user's group list from a
 * stored user setting, the secret summaries, folder lists and a single folder's summary. Each list
 * method requests pages in a loop, advancing skip by the page size until the page's HasNext is not
 * true. The JSON is parsed with Newtonsoft and the records are gathered into one list. Every
 * method passes failures to ProcessException and throws what it returns, and each non-success
 * response goes to ProcessRequestErrorResponse before the body is read.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Clients;
using Dratanor.ConnectionManager.Common.Configs;
using Dratanor.ConnectionManager.Common.Data.Contracts;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Services.Contracts;
using Dratanor.ConnectionManager.SecretServer.Attributes;
using Dratanor.ConnectionManager.SecretServer.Models.Configs;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using DryIoc;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Clients;

internal partial class SecretServerClient : SecretServerClientBase<SecretServerClient>, ISecretServerClient
{
    public async Task<IEnumerable<string>?> GetStandardUserGroups()
    {
        try
        {
            var fieldName = nameof(SetupConfigObject.StandardUserGroups);
            // The groups are stored as a JSON string array in the user setting named after
            // SetupConfigObject.StandardUserGroups.
            var result = await GetUserSetting(fieldName).ConfigureAwait(false);
            // A null or empty setting yields an empty list without parsing, and otherwise the JSON
            // array is deserialized as it stands.
            return string.IsNullOrEmpty(result.SettingValue) ? new List<string>() : JsonConvert.DeserializeObject<string[]>(result.SettingValue!);
        }
        catch (Exception ex)
        {
            throw ProcessException(ex);
        }
    }

    public async Task<IEnumerable<SecretSummary>> GetStandardUserSecrets()
    {
        try
        {
            var secrets = new List<SecretSummary>();
            PagingOfSecretSummary? page = null;
            var skip = 0;
            do
            {
                // The page size comes from ItemsBatchSize, so skip moves by the same amount as
                // take.
                string url = $"{ConfigApi.SecretServerUrl}/secrets?skip={skip}&take={ItemsBatchSize}";
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }
                
                string responseStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // The page is dereferenced without a null check, so a body that parses to null
                // raises an exception, which the catch passes on through ProcessException.
                page = JsonConvert.DeserializeObject<PagingOfSecretSummary>(responseStr);
                secrets.AddRange(page!.Records);
                skip += ItemsBatchSize;

                response = null;
            }
            while (page.HasNext.GetValueOrDefault());

            return secrets;
        }
        catch (Exception ex)
        {
            throw ProcessException(ex);
        }
    }

    public async Task<IEnumerable<FolderSummary>> GetStandardUserSecretsFolders(string parentId)
    {
        try
        {
            var folders = new List<FolderSummary>();
            PagingOfFolderSummary? page = null;
            var skip = 0;
            do
            {
                // Pages hold 10000 items. With more than 10000 folders, the first request uses
                // skip=0 and the second skip=10000, until HasNext is no longer true.
                string url = parentId != null
                    ? $"{ConfigApi.SecretServerUrl}/folders?parentId={parentId}&skip={skip}&take={10000}"
                    : $"{ConfigApi.SecretServerUrl}/folders?skip={skip}&take={10000}";
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                string responseStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                page = JsonConvert.DeserializeObject<PagingOfFolderSummary>(responseStr);
                folders.AddRange(page!.Records);
                skip += 10000;

                response = null;
            }
            while (page.HasNext.GetValueOrDefault());

            // Only folders whose ParentFolderId equals parentId parsed as an int are kept. A
            // non-numeric parentId throws FormatException, which is routed through
            // ProcessException.
            return parentId != null ? folders.Where(f => f.ParentFolderId == int.Parse(parentId)) : folders;
        }
        catch (Exception ex)
        {
            throw ProcessException(ex);
        }
    }

    public async Task<IEnumerable<FolderSummary>> GetStandardUserSecretsFolders(string parentId, GetEntitiesRequest request)
    {
        try
        {
            var folders = new List<FolderSummary>();
            PagingOfFolderSummary? page = null;
            var skip = 0;

            do
            {
                // The optional filters are appended only when set, so an empty request lists every
                // folder the user has list permission on.
                string filterParams = "";
                if(!string.IsNullOrWhiteSpace(request.ParentFolderId))
                {
                    filterParams += $"&parentId={request.ParentFolderId}";
                }

                if (!string.IsNullOrWhiteSpace(request.SearchTerm))
                {
                    // Only the search text is URL-escaped; the ids are inserted as they are given.
                    filterParams += $"&filter.searchText={Uri.EscapeDataString(request.SearchTerm)}";
                }

                if (request.ShowHiddenFolders.HasValue)
                {
                    // A bool interpolates as "True" or "False", so that text is what the server
                    // receives.
                    filterParams += $"&filter.includeInactiveFolders={request.ShowHiddenFolders.Value}";
                }

                if (!string.IsNullOrWhiteSpace(request.GroupId))
                {
                    filterParams += $"&filter.teamId={request.GroupId}";
                }

                string url = $"{ConfigApi.SecretServerUrl}/folders?take={10000}&skip={skip}&filter.permissions=list{filterParams}";
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    await ProcessRequestErrorResponse(response).ConfigureAwait(false);
                }

                string responseStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                page = JsonConvert.DeserializeObject<PagingOfFolderSummary>(responseStr);
                folders.AddRange(page!.Records);
                skip += 10000;

                response = null;
            } while (page.HasNext.GetValueOrDefault());

            // The same ParentFolderId check as the query parameter is applied again to the
            // gathered records, with the same int parsing.
            return !string.IsNullOrWhiteSpace(request.ParentFolderId) ? folders.Where(f => f.ParentFolderId == int.Parse(request.ParentFolderId)) : folders;
        }
        catch (Exception ex)
        {
            throw ProcessException(ex);
        }
    }

    public async Task<FolderSummary> GetVaultFolderSummary(string id)
    {
        // This check sits outside the try, so the ArgumentException reaches the caller directly
        // rather than through ProcessException.
        if (string.IsNullOrEmpty(id)) throw new ArgumentException("Invalid id");
        try
        {
            var url = $"{ConfigApi.SecretServerUrl}/folders/{id}";
            var response = await HttpClient.GetAsync(url).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)

            {
                await ProcessRequestErrorResponse(response).ConfigureAwait(false);
            }
                
            string responseStr = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The single folder object is deserialized from the body and returned without a null
            // check.
            return JsonConvert.DeserializeObject<FolderSummary>(responseStr);
        }
        catch (Exception ex)
        {
            throw ProcessException(ex);
        }
    }
}
