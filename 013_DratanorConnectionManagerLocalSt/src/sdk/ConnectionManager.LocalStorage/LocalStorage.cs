using AutoMapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;

namespace LocalStorageServices
{
    internal partial class LocalStorageService : ILocalStorage
    {
        /// <summary>
        ///   Gets child folders of given folder.
        /// </summary>
        public IEnumerable<SecretFolder> GetChildFolders(SecretFolder folder)
        {
            // A null folder means the repository root, keyed by localRepositoryId.
            var parentId = folder?.Id ?? localRepositoryId;

            if (foldersByParent.TryGetValue(parentId, out var childFolders))
            {
                return mapper.Map<IEnumerable<SecretFolder>>(childFolders.Values).ToList();
            }

            // An unknown parent gives an empty list, not an exception.
            return new List<SecretFolder>();
        }

        /// <summary>
        ///   Gets child secrets of given folder.
        /// </summary>
        public IEnumerable<Secret> GetChildSecrets(SecretFolder folder)
        {
            var parentId = folder?.Id ?? localRepositoryId;

            if (childSecretsByParentId.TryGetValue(parentId, out var secrets))
            {
                return secrets.Values.Select(ConvertSecret).ToList();
            }

            return new List<Secret>();
        }


        /// <summary>
        ///   Gets the secrets and folders in the local repository based on the given request.
        /// </summary>
        /// <param name="request">Paging, filtering and sorting options for the query.</param>
        /// <returns>Paged result set of secrets and folders.</returns>
        public GetEntitiesResult GetEntities(GetEntitiesRequest request)
        {

            if (string.IsNullOrEmpty(request.SortColumn))
            {
                throw new ArgumentException(@"Null or empty sort column is invalid!");
            }

            if (request.ScrollToEntity != null)
            {
                return GetEntitiesScrolledTo(request);
            }

            var foldersCount = 0;
            var secretsCount = 0;
            // First we get the list of folders
            if (!request.ReturnSecretsOnly)
            {
                var entities = new List<SecretRepositoryEntity>();
                entities.AddRange(GetFoldersPage(request, out var skippedFoldersCount, out foldersCount));

                if (entities.Count < request.PageSize)
                {
                    // If this page holds any folders, secrets start from their beginning.
                    // Otherwise the offset is shifted past all folders: offset 30 with 25 folders
                    // skipped starts secrets at index 5.
                    var startIndex = entities.Count > 0 ? 0 : request.Offset - skippedFoldersCount;
                    // Secrets only fill the room the folders left, e.g. a page size of 20 with 8
                    // folders leaves 12.
                    var pageSize = request.PageSize - entities.Count;
                    var secrets = GetSecretsPage(request, startIndex, pageSize, out secretsCount);
                    entities.AddRange(secrets);
                }

                return new GetEntitiesResult
                {
                    TotalCount = foldersCount + secretsCount,
                    Entities = entities
                };
            }
            else
            {
                var secrets = GetSecretsPage(request, request.Offset, request.PageSize, out secretsCount);

                return new GetEntitiesResult
                {
                    TotalCount = secretsCount,
                    Entities = secrets.ToList<SecretRepositoryEntity>()
                };
            }
        }

        public SecretFolder UpdateFolder(SecretFolder folder)
        {
            if (string.IsNullOrEmpty(folder.SecretRepositoryId) ||
                folder.SecretRepositoryId != localRepositoryId || 
                string.IsNullOrEmpty(folder.Name))
            {
                throw new InvalidOperationException();
            }
            if (!appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                // Credentials are cleared before mapping, so they are never copied onto the stored
                // folder.
                ClearFolderCredentials(folder);
            }

            // The indexer throws KeyNotFoundException for an unknown Id.
            var updatedFolder = folders[folder.Id];
            var result = mapper.Map(folder, updatedFolder);
            SaveEntity(updatedFolder);

            // Update all child folders paths
            //   Use a stack to only copy a small portion of the path at each
            //   iteration instead of the full path each time
            var stack = new Stack<SecretFolder>();
            stack.Push(updatedFolder);
            while (stack.Count > 0)
            {
                var currentFolder = stack.Pop();

                // A parent is popped before its children are pushed, so its FullPath is already
                // current when a child builds its own path.
                currentFolder.FullPath = BuildFullPath(currentFolder);
                currentFolder.FolderPath = GetFolderFullPath(currentFolder);

                if (childSecretsByParentId.TryGetValue(currentFolder.Id, out var childSecrets))
                {
                    // The values are copied to a list before the loop so the loop does not
                    // enumerate the live collection.
                    childSecrets.Values.ToList().ForEach(s =>
                    {
                        s.FolderPath = currentFolder.FullPath;
                        s.FullPath = s.FolderPath + @"\" + s.Name;
                    });
                }

                if (foldersByParent.TryGetValue(currentFolder.Id, out var childFolders))
                {
                    childFolders.Values.ToList().ForEach(stack.Push);
                }
            }
            return mapper.Map<SecretFolder, SecretFolder>(updatedFolder);
        }

        public Secret MoveSecret(Secret secret, SecretFolder destinationFolder)
        {
            if (destinationFolder != null)
            {
                ValidateFolder(destinationFolder, @"destinationFolder");
            }
            ValidateSecret(secret, @"secret");

            if (destinationFolder?.Id == secret.ParentFolderId)
            {
                throw new InvalidOperationException(@"Parents folder cannot be the same!");
            }

            // Old secret obj (which was earlier associated with its old parent folder-id)
            var oldSecretObj = secrets[secret.Id];
            // Delete older secret (with older associated parentFolderId).
            DeleteSecret(secret);

            oldSecretObj.ParentFolderId = destinationFolder?.Id;
            oldSecretObj.FolderPath = GetFolderFullPath(oldSecretObj);
            oldSecretObj.FullPath = BuildFullPath(oldSecretObj);

            // New secret with updated associated parent-folder-id.
            var newSecretObj = MapSecret(oldSecretObj);


            // The secret keeps its Id, so this replaces the stored entry in place.
            secrets[newSecretObj.Id] = newSecretObj;

            SaveEntity(newSecretObj);
            AddSecretToParent(newSecretObj);

            return MapSecret(newSecretObj);
        }

        /// <summary>
        ///   Copies the given secret to the given destination folder and returns a new copy.
        /// </summary>
        public Secret CopySecret(Secret secret, SecretFolder destinationFolder)
        {
            if (destinationFolder != null)
            {
                ValidateFolder(destinationFolder, @"destinationFolder");
            }

            ValidateSecret(secret, @"secret");

            var newSecret = MapSecret(secret);
            newSecret.ParentFolderId = destinationFolder?.Id;
            // A copy never starts out as a favourite.
            newSecret.IsFavorite = false;

            return AddSecret(newSecret);
        }


        /// <summary>
        ///   Gets list of all folders.
        /// </summary>
        public IEnumerable<SecretFolder> GetFolders()
        {
            return mapper.Map<IEnumerable<SecretFolder>>(folders.Values).ToList();
        }

        /// <summary>
        ///   Gets list of all secrets.
        /// </summary>
        public IEnumerable<Secret> GetSecrets()
        {
            return secrets.Values.Select(ConvertSecretCopy).ToList();
        }

        /// <summary>
        ///   Tests if a given folder is somewhere inside another folder.
        /// </summary>
        /// <param name="folderToTest">Folder to test as being somewhere within parent folder.</param>
        /// <param name="parentFolder">Parent for folder to check.</param>
        public bool IsParent(SecretFolder folderToTest, SecretFolder parentFolder)
        {
            if (folderToTest == null)
            {
                return false;
            }

            do
            {
                // The folder itself counts as its own ancestor, so this also covers identical
                // folders. parentFolder must not be null.
                if (folderToTest.Id == parentFolder.Id)
                {
                    return true;
                }

                // The indexer throws if a ParentFolderId points to a folder that is not in
                // folders.
                folderToTest = folderToTest.ParentFolderId != null ? folders[folderToTest.ParentFolderId] : null;

            } while (folderToTest != null);

            return false;
        }

        /// <summary>
        ///   Moves the given folder to the given parent folder.
        /// </summary>
        /// <param name="folderToMove">The folder with new parent assigned.</param>
        /// <param name="destinationFolder">The new parent folder or null if moving to root.</param>
        public SecretFolder MoveFolder(SecretFolder folderToMove, SecretFolder destinationFolder)
        {
            ValidateFolder(folderToMove, @"folderToMove");
            if (destinationFolder != null)
            {
                ValidateFolder(destinationFolder, @"destinationFolder");
            }

            // Moving to root when already at root hits this too, since both Ids are null.
            if (destinationFolder?.Id == folderToMove.ParentFolderId)
            {
                throw new InvalidOperationException(@"Parents folder cannot be the same!");
            }
            if (destinationFolder?.Id == folderToMove.Id)
            {
                throw new InvalidOperationException(@"Folder cannot be the parent of itself!");
            }
            // A null destination means root, and IsParent returns false for it.
            if (IsParent(destinationFolder, folderToMove))
            {
                throw new InvalidOperationException(@"Folder cannot be moved into its children!");
            }

            var folder = folders[folderToMove.Id];
            RemoveFolderFromParent(folder); // Before changing the parent
            folder.ParentFolderId = destinationFolder?.Id;

            var folderMap = new Dictionary<string, SecretFolder>();

            // Update all child folders paths
            //   Use a stack to only copy a small portion of the path at each
            //   iteration instead of the full path each time
            var stack = new Stack<SecretFolder>();
            stack.Push(folder);
            while (stack.Count > 0)
            {
                var currentFolder = stack.Pop();
                // The indexer throws if the new parent has no entry in foldersByParent.
                var children = foldersByParent[GetParentId(currentFolder)];

                // An empty folder with the same name under the new parent absorbs the moved
                // folder. Its secrets and subfolders are re-pointed to it, and the moved folder is
                // removed.
                var currentEmptyChild = children.Values.FirstOrDefault(f => f.IsEmpty && f.Name == currentFolder.Name);
                if (currentEmptyChild != null)
                {
                    folderMap[currentFolder.Id] = currentEmptyChild;
                    // Both lists are copied before RemoveFolder, which may change the collections
                    // they come from. The indexers throw unless both lookups already hold an entry
                    // for this folder.
                    var secretsToUpdate = childSecretsByParentId[currentFolder.Id].Values.ToList();
                    var foldersToUpdate = foldersByParent[currentFolder.Id].Values.ToList(); // cannot copy a folder, we need to update references

                    RemoveFolder(currentFolder);
                    secretsToUpdate.ForEach(s =>
                    {
                        s.ParentFolderId = currentEmptyChild.Id;
                        UpdateSecret(s);
                    });

                    foldersToUpdate.ForEach(f =>
                    {
                        f.ParentFolderId = currentEmptyChild.Id;
                        // UpdateFolder recomputes the paths of this folder's whole subtree. It
                        // throws unless the folder belongs to the local repository and has a name.
                        UpdateFolder(f);
                    });
                }
                else
                {
                    folderMap[currentFolder.Id] = currentFolder;
                    currentFolder.FullPath = BuildFullPath(currentFolder);
                    currentFolder.FolderPath = GetFolderFullPath(currentFolder);

                    AddFolderToParent(currentFolder);
                    // Only the moved folder is ever pushed; UpdateFolder refreshes the paths of
                    // its descendants.
                    UpdateFolder(currentFolder);
                }

            }

            // Returns the merged-into folder if a merge happened, otherwise the moved folder
            // itself.
            return mapper.Map<SecretFolder, SecretFolder>(folderMap[folderToMove.Id]);
        }

        public SecretFolder CopyFolder(SecretFolder sourceFolder, SecretFolder destinationFolder)
        {
            ValidateFolder(sourceFolder, @"sourceFolder");
            if (destinationFolder != null)
            {
                ValidateFolder(destinationFolder, @"destinationFolder");
            }

            if (destinationFolder?.Id == sourceFolder.Id)
            {
                throw new InvalidOperationException(@"Folder cannot be the parent of itself!");
            }
            if (IsParent(destinationFolder, sourceFolder))
            {
                throw new InvalidOperationException(@"Folder cannot be copied into its children!");
            }

            var folder = mapper.Map<SecretFolder>(folders[sourceFolder.Id]);
            folder.ParentFolderId = destinationFolder?.Id;

            var folderMap = new Dictionary<string, SecretFolder>();

            // Update all child folders paths
            //   Use a stack to only copy a small portion of the path at each
            //   iteration instead of the full path each time
            var stack = new Stack<SecretFolder>();
            stack.Push(folder);
            while (stack.Count > 0)
            {
                // Each popped folder is a source-side folder, except the first, which carries the
                // source's Id. The mapped copy must keep that Id, because folderMap is keyed by
                // source Ids and the final lookup uses sourceFolder.Id.
                folder = stack.Pop();
                var currentEmptyChild = foldersByParent[GetParentId(folder)].Values.FirstOrDefault(f => f.IsEmpty && f.Name == folder.Name);
                var nonEmptyChildSecrets = childSecretsByParentId[folder.Id].Values.ToList();
                var allChildFolders = foldersByParent[folder.Id].Values.ToList();

                if (currentEmptyChild != null)
                {
                    // An empty folder of the same name already at that spot is reused instead of
                    // adding a duplicate.
                    folderMap[folder.Id] = currentEmptyChild;
                }
                else
                {
                    var folderCopy = mapper.Map<SecretFolder>(folder);
                    // Children are pushed only after their parent's entry is in folderMap, so a
                    // child finds its parent's copy here. The top folder finds nothing and keeps
                    // the destination Id. Dictionary lookups throw on a null key, so a root parent
                    // is looked up as an empty string.
                    folderCopy.ParentFolderId = folderMap.TryGetValue(folder.ParentFolderId ?? string.Empty, out var parentCopy) ? parentCopy.Id : folder.ParentFolderId;
                    var newFolder = AddFolder(folderCopy);
                    folderMap[folder.Id] = newFolder;
                }

                nonEmptyChildSecrets.ForEach(s =>
                {
                    // Secrets go into the folder the source maps to, whether that is a fresh copy
                    // or a reused empty folder.
                    CopySecret(s, folderMap[folder.Id]);
                });

                allChildFolders.ForEach(stack.Push);
            }

            return mapper.Map<SecretFolder, SecretFolder>(folderMap[sourceFolder.Id]);
        }
    }
}
