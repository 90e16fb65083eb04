/*
 * Adapts a synchronous local storage object to the asynchronous secret repository interface, so
 * callers can work with local secrets and folders like any other repository. Every operation first
 * checks that the storage is loaded, then calls the matching storage method and wraps the result
 * in an already completed Task. Each operation that changes data calls Save after the storage
 * change, so the change is written out within the same call. Connect must run before
 * GetChildSecrets is called with a null folder, because that path reads the connected repository.
 * The bulk entity operations collect items with GetFilteredEntities and pass them to DeleteItems,
 * CopyItems or MoveItems, which save only once, after the whole loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;

namespace LocalStorageServices
{
    /// <summary>
    /// None of the methods are async, so a guard that fails throws at the moment of the call. The
    /// exception is not stored in the returned Task, so a caller that keeps the Task without
    /// awaiting it still sees the exception at once.
    /// </summary>
    internal class LocalSecretRepositoryAdapter : ISecretRepositoryAdapter
    {
        /// <summary>
        /// Every read and write goes through this object, and its IsLoaded flag gates every public
        /// operation except GetFilteredEntities and the cache refresh methods.
        /// </summary>
        private readonly ILocalStorage _localStorage;

        /// <summary>
        /// Stays null until Connect succeeds. It is read only to build the root folder in
        /// GetChildSecrets, where a null value would throw NullReferenceException.
        /// </summary>
        private SecretRepository _repository;

        public LocalSecretRepositoryAdapter(ILocalStorage localStorage)
        {
            _localStorage = localStorage;
        }

        public Task Connect(SecretRepository repository)
        {
            // Only the repository whose Id equals the storage's LocalRepositoryId is accepted. For
            // any other repository this throws and leaves _repository unchanged.
            if (repository.Id != _localStorage.LocalRepositoryId)
            {
                throw new InvalidOperationException();
            }
            _repository = repository;
            // Task.FromResult(0) is used only as an already completed, non-generic Task.
            return Task.FromResult(0);
        }

        public Task<Secret> CreateSecret(Secret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            if (secret == null)
            {
                throw new InvalidOperationException();
            }
            // The storage is changed before Save is called. If AddSecret throws, Save is skipped.
            // If Save throws, the added secret stays in memory, but the caller gets the exception
            // and not the result.
            Secret result = _localStorage.AddSecret(secret);
            Save();
            return Task.FromResult(result);
        }

        public Task<SecretFolder> CreateFolder(SecretFolder folderToCreate)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            if (folderToCreate == null)
            {
                throw new InvalidOperationException();
            }
            SecretFolder result = _localStorage.AddFolder(folderToCreate);
            Save();
            return Task.FromResult(result);
        }

        public Task DeleteFolder(SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            if (folder == null)
            {
                throw new InvalidOperationException();
            }
            _localStorage.DeleteFolder(folder);
            Save();
            return Task.FromResult(0);
        }

        public Task<IEnumerable<Secret>> GetChildSecrets(SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            if (folder == null)
            {
                // A null folder stands for the repository root. It is replaced by a folder with a
                // null Id that belongs to the connected repository, so the storage receives a real
                // folder object.
                folder = new SecretFolder
                {
                    SecretRepositoryId = _repository.Id,
                    Id = null
                };
            }
            return Task.FromResult(_localStorage.GetChildSecrets(folder));
        }

        public Task<IEnumerable<Secret>> GetChildSecrets()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // The IsLoaded check here repeats the one inside the overload, so the same exception
            // is thrown either way.
            return GetChildSecrets(null);
        }

        public Task<IEnumerable<SecretFolder>> GetChildFolders()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            return GetChildFolders(null);
        }

        public Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // Unlike the secrets overload, a null folder is passed to the storage unchanged and no
            // root folder is built.
            return Task.FromResult(_localStorage.GetChildFolders(folder));
        }

        public Task<SecretFolder> GetFolder(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // Null and empty ids are rejected before any lookup. A whitespace id still reaches the
            // storage.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException(StringResources.ReadString(1734));
            }
            return Task.FromResult(_localStorage.GetFolder(id));
        }

        public Task<Secret> GetSecret(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException(StringResources.ReadString(1734));
            }
            return Task.FromResult(_localStorage.GetSecret(id));
        }

        public Task<IEnumerable<SecretFolder>> GetFolders()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            return Task.FromResult(_localStorage.GetFolders());
        }

        /// <summary>
        /// Every mutating method calls this after its storage change, so the IsLoaded check here
        /// runs a second time in the same call.
        /// </summary>
        private void Save()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            _localStorage.Save();
        }

        public Task<SecretFolder> UpdateFolder(SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // There is no null check here, unlike CreateFolder, so a null folder reaches the
            // storage as it is.
            SecretFolder result = _localStorage.UpdateFolder(folder);
            Save();
            return Task.FromResult(result);
        }

        public Task<Secret> UpdateSecret(Secret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            Secret result = _localStorage.UpdateSecret(secret);
            Save();
            return Task.FromResult(result);
        }

        public Task DeleteSecret(Secret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            _localStorage.DeleteSecret(secret);
            Save();
            return Task.FromResult(0);
        }

        public Task DeleteItems(IEnumerable<SecretRepositoryEntity> items)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // Items that are neither a Secret nor a SecretFolder are skipped without error. A null
            // sequence throws NullReferenceException at the foreach, before anything is deleted.
            foreach (SecretRepositoryEntity item in items)
            {
                if (item is Secret secret)
                {
                    _localStorage.DeleteSecret(secret);
                    continue;
                }
                if (item is SecretFolder folder)
                {
                    _localStorage.DeleteFolder(folder);
                    continue;
                }
            }
            // Save runs once, after all deletions. If a deletion throws partway through, the
            // earlier deletions remain in memory but are not saved.
            Save();
            return Task.FromResult(0);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // Results are kept in input order and hold only what the storage returned. For
            // example, two secrets, a folder and an entity of another kind give a list of three
            // moved items.
            List<SecretRepositoryEntity> list = new List<SecretRepositoryEntity>();
            foreach (SecretRepositoryEntity item in items)
            {
                if (item is Secret secret)
                {
                    Secret movedSecret = _localStorage.MoveSecret(secret, destinationFolder);
                    list.Add(movedSecret);
                    continue;
                }
                if (item is SecretFolder folder)
                {
                    SecretFolder movedFolder = _localStorage.MoveFolder(folder, destinationFolder);
                    list.Add(movedFolder);
                }
            }
            Save();
            return Task.FromResult((IEnumerable<SecretRepositoryEntity>)list);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // This list holds the new copies returned by the storage, not the source items, in the
            // same order as the input. Entities of any other kind are left out.
            List<SecretRepositoryEntity> list = new List<SecretRepositoryEntity>();
            foreach (SecretRepositoryEntity item in items)
            {
                if (item is Secret secret)
                {
                    Secret copiedSecret = _localStorage.CopySecret(secret, destinationFolder);
                    list.Add(copiedSecret);
                    continue;
                }
                if (item is SecretFolder folder)
                {
                    SecretFolder copiedFolder = _localStorage.CopyFolder(folder, destinationFolder);
                    list.Add(copiedFolder);
                }
            }
            Save();
            return Task.FromResult((IEnumerable<SecretRepositoryEntity>)list);
        }

        public Task<Secret> MoveSecret(SecretFolder destinationFolder, Secret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            Secret result = _localStorage.MoveSecret(secret, destinationFolder);
            Save();
            return Task.FromResult(result);
        }

        public Task<SecretFolder> MoveFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            SecretFolder result = _localStorage.MoveFolder(folder, destinationFolder);
            Save();
            return Task.FromResult(result);
        }

        public Task<GetEntitiesResult> GetEntities(GetEntitiesRequest request)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            return Task.FromResult(_localStorage.GetEntities(request));
        }

        public Task RefreshFoldersCache()
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<SecretRepositoryEntity>> GetFavorites()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            return Task.FromResult(_localStorage.GetFavorites());
        }

        public Task<IEnumerable<SecretRepositoryEntity>> FavoriteEntities(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            List<SecretRepositoryEntity> list = new List<SecretRepositoryEntity>();
            foreach (SecretRepositoryEntity entity in entities)
            {
                // The flag is set on the caller's own object before the storage update. Entities
                // of any other kind are changed but are neither updated nor returned. If an update
                // throws, objects already flagged keep the new value.
                entity.IsFavorite = isFavorite;
                if (entity is Secret secret)
                {
                    Secret item = _localStorage.UpdateSecret(secret);
                    list.Add(item);
                    continue;
                }
                if (entity is SecretFolder folder)
                {
                    SecretFolder updatedFolder = _localStorage.UpdateFolder(folder);
                    list.Add(updatedFolder);
                }
            }
            Save();
            return Task.FromResult((IEnumerable<SecretRepositoryEntity>)list);
        }

        public Task<SecretRepositoryEntity> FavoriteEntity(SecretRepositoryEntity entity, bool isFavorite)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            entity.IsFavorite = isFavorite;
            SecretRepositoryEntity result;
            if (entity is Secret secret)
            {
                result = _localStorage.UpdateSecret(secret);
            }
            else
            {
                // Unlike the batch method, an entity that is neither a Secret nor a SecretFolder
                // throws ArgumentException here. By that point its IsFavorite has already been
                // changed on the caller's object.
                if (!(entity is SecretFolder folder))
                {
                    throw new ArgumentException(StringResources.ReadString(3819));
                }
                result = _localStorage.UpdateFolder(folder);
            }
            Save();
            return Task.FromResult(result);
        }

        public Task<Secret> CopySecret(SecretFolder destinationFolder, Secret secret)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            Secret result = _localStorage.CopySecret(secret, destinationFolder);
            Save();
            return Task.FromResult(result);
        }

        public Task<SecretFolder> CopyFolder(SecretFolder destinationFolder, SecretFolder folder)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            SecretFolder result = _localStorage.CopyFolder(folder, destinationFolder);
            Save();
            return Task.FromResult(result);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> GetSharedSecrets()
        {
            throw new NotImplementedException();
        }

        public Task<List<SecretRepositoryEntityConnectionType>> GetEntitiesConnectionTypes()
        {
            throw new NotImplementedException();
        }

        public Task DeleteEntities(SecretFolder sourceFolder, IEnumerable<string> excludedIds)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // The entities are collected before anything is deleted, into a list that later
            // deletions do not change. DeleteItems then checks IsLoaded again and saves once.
            IEnumerable<SecretRepositoryEntity> items = GetFilteredEntities(sourceFolder, excludedIds);
            return DeleteItems(items);
        }

        public IEnumerable<SecretRepositoryEntity> GetFilteredEntities(SecretFolder sourceFolder, IEnumerable<string> excludedIds)
        {
            // Child folders come first, then child secrets. This method does not check IsLoaded
            // itself.
            List<SecretRepositoryEntity> entities = new List<SecretRepositoryEntity>();
            if (sourceFolder != null)
            {
                entities.AddRange(_localStorage.GetChildFolders(sourceFolder));
                entities.AddRange(_localStorage.GetChildSecrets(sourceFolder));
            }
            else
            {
                // With no source folder, only the secrets that GetSecrets returns are collected
                // and no folders are included. Deleting, copying or moving with a null source
                // therefore leaves folders alone.
                entities.AddRange(_localStorage.GetSecrets());
            }
            if (excludedIds == null)
            {
                return entities;
            }
            // Filtering is lazy, and each entity's Id is tested against the whole excluded
            // sequence. For example, child folders A and B and child secret C with excludedIds
            // {"B"} give A and then C.
            return entities.Where(entity => !excludedIds.Contains(entity.Id));
        }

        public Task<IEnumerable<SecretRepositoryEntity>> CopyEntities(SecretFolder destinationFolder, SecretFolder sourceFolder, IEnumerable<string> excludedIds)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // The check runs before any entity is collected, so when IsParent(destinationFolder,
            // sourceFolder) is true, nothing is copied and nothing is saved.
            if (_localStorage.IsParent(destinationFolder, sourceFolder))
            {
                throw new InvalidOperationException(StringResources.ReadString(3832));
            }
            IEnumerable<SecretRepositoryEntity> items = GetFilteredEntities(sourceFolder, excludedIds);
            return CopyItems(destinationFolder, items);
        }

        public Task<IEnumerable<SecretRepositoryEntity>> MoveEntities(SecretFolder destinationFolder, SecretFolder sourceFolder, IEnumerable<string> excludedIds)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }
            // The same check as in CopyEntities, only with a different message. When it fails, no
            // item is moved.
            if (_localStorage.IsParent(destinationFolder, sourceFolder))
            {
                throw new InvalidOperationException(StringResources.ReadString(1978));
            }
            IEnumerable<SecretRepositoryEntity> items = GetFilteredEntities(sourceFolder, excludedIds);
            return MoveItems(destinationFolder, items);
        }

        /// <summary>
        /// Both cache refresh calls do nothing and return a task that has already completed.
        /// </summary>
        public Task RefreshFavoritesCache()
        {
            return Task.FromResult(0);
        }

        public Task RefreshSharedSecretsCache()
        {
            return Task.FromResult(0);
        }
    }
}
