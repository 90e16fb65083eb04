/*
 * Contract for working with the folders and secrets inside one repository: reading, creating,
 * updating, deleting, moving and copying them one at a time or in batches, plus paging, favorites,
 * shared secrets and connection types. Single-item methods return the resulting entity, and the
 * batch methods mirror them over collections of SecretRepositoryEntity. The three Refresh methods
 * reload cached folders, favorites and shared secrets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Common.Interfaces.Repository
{
    using Dratanor.ConnectionManager.Common.Models;

    public interface ISecretRepositoryAdapter
    {
        /// <summary>
        /// Connects to a repository. Should be called before most other methods.
        /// </summary>
        Task Connect(SecretRepository repository);

        /// <summary>
        /// Creates a folder. The source folder is the repository's root (which must exist) if folderToCreate.ParentId
        /// is null.
        /// </summary>
        Task<SecretFolder> CreateFolder(SecretFolder folderToCreate);

        Task<IEnumerable<SecretFolder>> GetFolders();
        Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder);
        Task<IEnumerable<SecretFolder>> GetChildFolders();

        Task<SecretFolder> GetFolder(string id);

        Task DeleteFolder(SecretFolder folder);
        Task DeleteSecret(Secret secret);
        Task<Secret> CreateSecret(Secret secret);
        Task<Secret> GetSecret(string id);
        Task<IEnumerable<Secret>> GetChildSecrets(SecretFolder folder);
        Task<IEnumerable<Secret>> GetChildSecrets();
        Task<SecretFolder> UpdateFolder(SecretFolder folder);
        Task<Secret> UpdateSecret(Secret secret);
        /// <summary>
        /// Move and copy take the destination folder first and the item second; the returned object
        /// is the moved or copied item.
        /// </summary>
        Task<Secret> MoveSecret(SecretFolder destinationFolder, Secret secret);
        Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder);
        Task<Secret> CopySecret(SecretFolder destinationFolder, Secret secret);
        Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder);
        /// <summary>
        /// Returns a page of secret repository entities (ie folders and secrets)
        /// </summary>
        Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request);

        Task<IEnumerable<SecretRepositoryEntity>> GetFavorites();
        Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets();

        /// <summary>
        /// Sets or clears the favorite mark depending on isFavorite and returns the entity.
        /// </summary>
        Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite);

        /// <summary>
        /// Returns a list of entity connection types for the repository.
        /// </summary>
        Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes();
        Task RefreshFoldersCache();
        Task RefreshFavoritesCache();
        Task RefreshSharedSecretsCache();
        /// <summary>
        /// The batch methods take any mix of folders and secrets as SecretRepositoryEntity.
        /// </summary>
        Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);
        Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite);
        Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
        Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
    }
}
