/*
 * Declares a cache of Secret Server data for one repository. Connect binds it to a repository and
 * Close ends it. Paged item and folder queries take skip and take and return a list paired with an
 * int. Getters cover favorites, shared secrets and templates, and the Update methods change
 * favorites or refresh the favorites and shared-secret caches.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Cache data associated with repository
    /// </summary>
    internal interface ISecretServerRepositoryCache
    {
        Task Connect(SecretRepository repository);
        Task Close();
        Task<Tuple<List<SecretServerSecret>, int>> GetItems(GetEntitiesRequest request, int skip, int take);
        Task<Tuple<List<SecretFolder>, int>> GetFolders(GetEntitiesRequest request, int skip, int take);
        Task<SecretFolder> GetFolder(string id);
        Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder);
        Task<IEnumerable<SecretServerSecret>> GetFavoriteSecrets();
        Task<IEnumerable<SecretFolder>> GetFavoriteFolders();
        Task<IEnumerable<SecretServerSecret>> GetSharedSecrets();
        Task UpdateFavoriteSecret(SecretServerSecret secret);
        Task UpdateFavoriteFolders(IEnumerable<string> folders);
        Task<List<SecretTemplate>> GetSecretTemplates();
        Task UpdateFavoritesCache();
        Task UpdateSharedSecretsCache();
    }
}
