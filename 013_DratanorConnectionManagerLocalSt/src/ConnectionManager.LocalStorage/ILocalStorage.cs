/*
 * Declares a store for secret folders, secrets, repositories, recent secrets, favorites and user
 * settings. Create, Load, Save and Unload cover its lifecycle, and IsLoaded reports its state.
 * Lookups take string ids, while most add, update, move and copy members take and return model
 * objects of the type they act on.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.LocalStorage
{
    public interface ILocalStorage
    {
        /// <summary>
        /// The repository name is optional; omitting it passes null.
        /// </summary>
        void Create(string localRepositoryName = null);

        void Load();

        void Save();

        bool IsLoaded { get; }

        string LocalRepositoryId { get; }

        SecretFolder AddFolder(SecretFolder folderToCreate);

        SecretFolder GetFolder(string id);

        Secret GetSecret(string id);

        IEnumerable<SecretFolder> GetFolders();

        IEnumerable<SecretFolder> GetChildFolders(SecretFolder folder);

        IEnumerable<Secret> GetChildSecrets(SecretFolder folder);

        RecentSecret AddRecentSecret(RecentSecret secret);

        void DeleteRecentSecret(RecentSecret secret);

        IEnumerable<SecretRepository> GetRepositories();

        SecretRepository AddRepository(SecretRepository repositoryToAdd);

        SecretRepository GetRepository(string id);

        bool ContainsRepository(string id);

        void DeleteRepository(SecretRepository repository);

        IEnumerable<RecentSecret> GetRecentSecrets();

        /// <summary>
        /// One of three GetRepositories overloads: this one filters by SecretRepositoryType, while
        /// the others take no argument or a GetRepositoriesRequest.
        /// </summary>
        IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType);

        void DeleteFolder(SecretFolder folder);

        Secret AddSecret(Secret secret);

        void DeleteSecret(Secret secret);

        SecretFolder UpdateFolder(SecretFolder folder);

        Secret UpdateSecret(Secret secret);

        SecretRepository UpdateRepository(SecretRepository repository);

        void UpdateUserSettings(UserSettings settings);

        UserSettings GetUserSettings();

        /// <summary>
        /// Move and copy members take the item first and the destination folder second, and return
        /// a Secret or SecretFolder.
        /// </summary>
        Secret MoveSecret(Secret secret, SecretFolder destinationFolder);

        Secret CopySecret(Secret secret, SecretFolder destinationFolder);

        SecretFolder MoveFolder(SecretFolder folderToMove, SecretFolder destinationFolder);

        SecretFolder CopyFolder(SecretFolder sourceFolder, SecretFolder destinationFolder);

        IEnumerable<Secret> GetSecrets();

        GetEntitiesResult GetEntities(GetEntitiesRequest request);

        GetRepositoriesResult GetRepositories(GetRepositoriesRequest request);

        void ClearAllSecretsCredentials();

        IEnumerable<SecretRepositoryEntity> GetFavorites();

        /// <summary>
        /// Argument order matters: the folder being tested comes first and the candidate parent
        /// second.
        /// </summary>
        bool IsParent(SecretFolder folderToTest, SecretFolder parentFolder);

        void ClearAllSecretServerCredentials();

        void Unload();
    }
}
