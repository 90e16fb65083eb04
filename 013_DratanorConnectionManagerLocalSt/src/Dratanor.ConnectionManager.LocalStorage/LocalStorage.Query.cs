/*
 * Private helpers for the local storage service. QueryFolders and QuerySecrets list the direct
 * children of a folder after filtering, ordering and a scroll-to window, and GetEntitiesScrolledTo
 * combines them into one page. The other helpers keep the parent-keyed dictionaries
 * (foldersByParent, childSecretsByParentId) in step with the flat folders and secrets
 * dictionaries, check entities against localRepositoryId, clear stored credentials, and return
 * entities and repositories through the mapper instead of the stored instances.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.LocalStorage;
using Newtonsoft.Json;

namespace LocalStorageServices
{
    internal partial class LocalStorageService : ILocalStorage
    {
        #region Private Methods

        /// <summary>
        /// Keeps every ordered item before request.ScrollToEntity, that entity, and PageSize more
        /// after it. With PageSize 2, the target and the next two items are added before the loop
        /// breaks. If the target is absent, all filtered folders come back. ScrollToEntity must be
        /// non-null because its Id is read for every item.
        /// </summary>
        private List<SecretFolder> QueryFolders(GetEntitiesRequest request, out bool scrollToEntityFound, out int totalResultsCount)
        {
            scrollToEntityFound = false;
            totalResultsCount = 0;

            ConcurrentDictionary<string, SecretFolder> allFoldersFolders;
            // A request for secrets only, or a parent with no child bucket, gives an empty list
            // with both out values still at their defaults.
            if (request.ReturnSecretsOnly || !foldersByParent.TryGetValue(GetFolderId(request.Folder), out allFoldersFolders))
            {
                return new List<SecretFolder>();
            }

            var allFolders = new List<SecretFolder>();

            var allFoldersFiltered = allFoldersFolders.Values.Filter(request).ToList();
            // The total counts all filtered folders, not just the ones returned.
            totalResultsCount = allFoldersFiltered.Count();

            var entityCounter = 0;
            foreach (SecretFolder entity in allFoldersFiltered.Order(request))
            {
                allFolders.Add(mapper.Map<SecretFolder>(entity));

                if (entity.Id == request.ScrollToEntity.Id)
                {
                    scrollToEntityFound = true;
                }

                // The short-circuit means the counter only advances once the target has been seen.
                // The target itself counts as 1, which is why PageSize items follow it.
                if (scrollToEntityFound && (++entityCounter > request.PageSize))
                {
                    break;
                }
            }

            return allFolders;
        }

        /// <summary>
        /// Uses the same scroll-to window as QueryFolders. It has no out flag, so callers cannot
        /// tell whether the target was among the secrets.
        /// </summary>
        private List<Secret> QuerySecrets(GetEntitiesRequest request, out int totalResultsCount)
        {
            ConcurrentDictionary<string, Secret> allSecrets;
            totalResultsCount = 0;

            // A null folder searches every stored secret. QueryFolders, by contrast, maps a null
            // folder to the root bucket keyed by localRepositoryId.
            if (request.Folder != null)
            {
                if (!childSecretsByParentId.TryGetValue(request.Folder.Id, out allSecrets))
                {
                    return new List<Secret>();
                }
            }
            else
            {
                allSecrets = secrets;
            }

            var containsScrollToItem = false;

            var result = new List<Secret>();

            var filteredSecrets = allSecrets.Values.Filter(request).ToList();
            totalResultsCount = filteredSecrets.Count();

            var entityCounter = 0;
            foreach (Secret secret in filteredSecrets.Order(request))
            {
                result.Add(MapSecret(secret));

                if (secret.Id == request.ScrollToEntity.Id)
                {
                    containsScrollToItem = true;
                }

                if (containsScrollToItem && (++entityCounter > request.PageSize))
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Lists folders before secrets. folderResultsCount receives the secret count in every
        /// branch, and TotalCount adds it to the folder total.
        /// </summary>
        private GetEntitiesResult GetEntitiesScrolledTo(GetEntitiesRequest request)
        {
            var totalResultsCount = 0;
            var folderResultsCount = 0;

            if (request.ReturnSecretsOnly)
            {
                var resultSecrets = QuerySecrets(request, out folderResultsCount);
                return new GetEntitiesResult { TotalCount = folderResultsCount, Entities = resultSecrets.ToList<SecretRepositoryEntity>() };
            }

            var result = QueryFolders(request, out bool containsScrollToItem, out totalResultsCount).ToList<SecretRepositoryEntity>();

            // If the target was not among the folders, the scroll-to window runs over the secrets
            // instead.
            if (!containsScrollToItem)
            {
                result.AddRange(QuerySecrets(request, out folderResultsCount));
            }
            else if (result.Count < request.PageSize)
            {
                result.AddRange(GetSecretsPage(request, 0, request.PageSize - result.Count, out folderResultsCount));
            }
            else
            {
                // Called only so folderResultsCount holds the secret total; its list is discarded.
                QuerySecrets(request, out folderResultsCount);
            }

            return new GetEntitiesResult { TotalCount = totalResultsCount + folderResultsCount, Entities = result };
        }

        private string GetFolderId(SecretFolder folder)
        {
            // A null folder stands for the repository root, keyed by localRepositoryId.
            return folder?.Id ?? localRepositoryId;
        }

        /// <summary>
        /// Files the folder under its parent's bucket, creating the bucket on first use. A folder
        /// with no parent goes under localRepositoryId. An entry with the same Id is replaced.
        /// </summary>
        private void AddFolderToParent(SecretFolder folder)
        {
            ConcurrentDictionary<string, SecretFolder> foldersByParentId = null;
            var parentId = folder.ParentFolderId ?? localRepositoryId;

            if (!foldersByParent.TryGetValue(parentId, out foldersByParentId))
            {
                // Repeats the lookup just before creating the bucket.
                if (!foldersByParent.TryGetValue(parentId, out foldersByParentId))
                {
                    foldersByParent[parentId] = foldersByParentId = new ConcurrentDictionary<string, SecretFolder>();
                }
            }

            foldersByParentId[folder.Id] = folder;
        }

        /// <summary>
        /// Same as AddFolderToParent, but for secrets in childSecretsByParentId.
        /// </summary>
        private void AddSecretToParent(Secret secret)
        {
            ConcurrentDictionary<string, Secret> secretsByParentId = null;
            var parentId = secret.ParentFolderId ?? localRepositoryId;

            if (!childSecretsByParentId.TryGetValue(parentId, out secretsByParentId))
            {
                if (!childSecretsByParentId.TryGetValue(parentId, out secretsByParentId))
                {
                    childSecretsByParentId[parentId] = secretsByParentId = new ConcurrentDictionary<string, Secret>();
                }
            }

            secretsByParentId[secret.Id] = secret;
        }

        private static string GenerateId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Only syncs favorite membership with the entity's IsFavorite flag; nothing else is stored
        /// here.
        /// </summary>
        private void SaveEntity(SecretRepositoryEntity entity)
        {
            if (entity.IsFavorite)
            {
                AddFavorite(entity);
            }
            else
            {
                RemoveFavorite(entity);
            }
        }

        /// <summary>
        /// Falls back to SecretRepositoryId, whereas AddFolderToParent uses localRepositoryId. The
        /// two keys match for folders that passed ValidateFolder.
        /// </summary>
        private string GetParentId(SecretFolder folder)
        {
            return folder.ParentFolderId ?? folder.SecretRepositoryId;
        }

        private void RemoveFolderFromParent(SecretFolder folder)
        {
            // The indexer throws KeyNotFoundException if the parent has no bucket.
            foldersByParent[GetParentId(folder)].TryRemove(folder.Id, out SecretFolder filterFolder);
        }

        /// <summary>
        /// Drops the folder from the flat index and discards the child buckets keyed by its Id. It
        /// does not touch the parent's bucket (see RemoveFolderFromParent) or the secrets
        /// dictionary.
        /// </summary>
        private void RemoveFolder(SecretFolder folder)
        {
            folders.TryRemove(folder.Id, out SecretFolder filterFolder);
            childSecretsByParentId.TryRemove(folder.Id, out ConcurrentDictionary<string, Secret> filterSecret);
            foldersByParent.TryRemove(folder.Id, out ConcurrentDictionary<string, SecretFolder> filterSecondFolder);
        }

        /// <summary>
        /// Throws ArgumentNullException for null, and InvalidOperationException when the secret
        /// belongs to another repository or has no repository id.
        /// </summary>
        private void ValidateSecret(Secret secret, string parameterName)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if ((string.IsNullOrEmpty(secret.SecretRepositoryId)) || (secret.SecretRepositoryId != localRepositoryId))
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Runs the same checks as ValidateSecret, and also requires the folder to already be in
        /// the folders index.
        /// </summary>
        private void ValidateFolder(SecretFolder folder, string parameterName)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if ((string.IsNullOrEmpty(folder.SecretRepositoryId)) || (folder.SecretRepositoryId != localRepositoryId))
            {
                throw new InvalidOperationException();
            }

            if (!folders.ContainsKey(folder.Id))
            {
                throw new FolderNotExistException(folder);
            }
        }

        private IEnumerable<RecentSecret> GetLatestRecentSecrets()
        {
            // Newest connection first, capped at RecentSecretLimit.
            return recentSecrets.Values.OrderByDescending(x => x.ConnectedOn).Take(RecentSecretLimit);
        }

        /// <summary>
        /// Nulls Credentials on secrets, folders and recent secrets whose repository differs from
        /// newRepositoryId.
        /// </summary>
        private void ClearRepositoryCredentials(string newRepositoryId)
        {
            foreach (var secret in secrets.Values.Where(s => s.SecretRepositoryId != newRepositoryId).Select(arg => arg as SecretRepositoryEntity).Concat(folders.Values.Where(f => f.SecretRepositoryId != newRepositoryId).Select(arg => arg as SecretRepositoryEntity)).Concat(recentSecrets.Values.Where(rs => rs.SecretRepositoryId != newRepositoryId).Select(arg => arg as SecretRepositoryEntity)))
            {
                secret.Credentials = null;
            }

             // Then nulls Credentials on every remaining recent secret, whatever its repository.
             recentSecrets.Values.Where(rs => rs.Credentials != null).ToList().ForEach(rs => rs.Credentials = null);
        }

        private void ClearFolderCredentials(SecretFolder folder)
        {
            // Only embedded credentials are blanked, in place; the Credentials object stays
            // attached.
            if (folder.Credentials is EmbededCredentials embededCredentials)
            {
                embededCredentials.UserName = null;
                embededCredentials.Password = null;
            }
        }

        private void ClearSecretCredentials(Secret secret)
        {
            if (secret.Credentials is EmbededCredentials embededCredentials)
            {
                embededCredentials.UserName = null;
                embededCredentials.Password = null;
            }

            // Typed secrets also carry their own login fields. The as casts assume Type matches
            // the runtime class. Other types only lose their embedded credentials.
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    (secret as RdpSecret).UserName = null;
                    (secret as RdpSecret).Password = null;
                    break;
                case SecretType.Ssh:
                    (secret as SshSecret).Passphrase = null;
                    (secret as SshSecret).PrivateKeyFile = null;
                    (secret as SshSecret).UserName = null;
                    (secret as SshSecret).Password = null;
                    break;
            }
        }
        
        /// <summary>
        /// Folders go through the mapper and secrets through MapSecret; any other entity type
        /// throws NotSupportedException.
        /// </summary>
        private SecretRepositoryEntity MapEntity(SecretRepositoryEntity entity)
        {
            if (entity is SecretFolder secretFolder)
            {
                return mapper.Map<SecretFolder, SecretFolder>(secretFolder);
            }

            if (entity is Secret secret)
            {
                return MapSecret(secret);
            }
            
            throw new NotSupportedException();
        }

        /// <summary>
        /// Works on a mapped copy, so the stored repository keeps its IsUnlocking flag and
        /// credentials.
        /// </summary>
        private SecretRepository PrepareRepository(SecretRepository repository)
        {
            SecretRepository mappedRepository = MapRepository(repository);
            mappedRepository.IsUnlocking = false;

            if (mappedRepository.Type == SecretRepositoryType.SecretServer)
            {
                var secretServerRepository = mappedRepository as SecretServerRepository;
                // A Secret Server repository keeps its user name and password only when
                // StoreCredentialsInLocalStorage is set.
                if (!secretServerRepository.StoreCredentialsInLocalStorage)
                {
                    secretServerRepository.Password = null;
                    secretServerRepository.UserName = null;
                }
            }

            return mappedRepository;
        }

        /// <summary>
        /// Maps each repository as its concrete type so subtype properties carry over. Types other
        /// than Local and SecretServer throw InvalidOperationException.
        /// </summary>
        private SecretRepository MapRepository(SecretRepository repository)
        {
            SecretRepository result = null;

            switch (repository.Type)
            {
                case SecretRepositoryType.Local:
                    result = mapper.Map<LocalRepository, LocalRepository>(repository as LocalRepository);
                    break;
                case SecretRepositoryType.SecretServer:
                    result = mapper.Map<SecretServerRepository, SecretServerRepository>(repository as SecretServerRepository);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return result;
        }

        #endregion
    }
}
