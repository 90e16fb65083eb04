using AutoMapper;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LocalStorageServices
{
    /// <summary>
    /// Local storage implementation.
    /// </summary>
    internal partial class LocalStorageService : ILocalStorage
    {
        private const int RecentSecretLimit = 15;

        #region private members
        /// <summary>
        /// User settings object
        /// </summary>
        private UserSettings userSettings;

        private string lastBackupVersion;

        private DateTime? backupTime;

        /// <summary>
        /// Current local repository
        /// </summary>
        private string localRepositoryId;

        /// <summary>
        /// Content store
        /// </summary>
        private readonly ContentStore contentStore;

        /// <summary>
        /// Mapper for cloning
        /// </summary>
        private readonly IMapper mapper;

        /// <summary>
        /// Application settings object.
        /// </summary>
        private readonly IAppSettings appSettings;

        /// <summary>
        /// Logger object
        /// </summary>
        private readonly ILogger<LocalStorageService> logger;

        private bool isLoaded;

        private ConcurrentDictionary<string, SecretRepository> repositories = new ConcurrentDictionary<string, SecretRepository>();

        private ConcurrentDictionary<string, SecretFolder> folders = new ConcurrentDictionary<string, SecretFolder>();

        private ConcurrentDictionary<string, Secret> secrets = new ConcurrentDictionary<string, Secret>();

        private ConcurrentDictionary<string, RecentSecret> recentSecrets = new ConcurrentDictionary<string, RecentSecret>();

        /// <summary>
        /// Keys are a folder id, or the repository id for root-level folders. The same keying
        /// applies to childSecretsByParentId.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>> foldersByParent = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();

        private ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>> childSecretsByParentId = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();

        private ConcurrentDictionary<string, SecretRepositoryEntity> favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();

        /// <summary>
        /// Has a single permit, so at most one holder at a time.
        /// </summary>
        private readonly SemaphoreSlim lockSemaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region C'tors
        public LocalStorageService(ContentStore contentStore, IMapper mapper, ILogger<LocalStorageService> logger, IAppSettings appSettings)
        {
            this.contentStore = contentStore;
            this.mapper = mapper;
            this.appSettings = appSettings;
            this.logger = logger;
        }
        #endregion

        #region public properties
        /// <summary>
        /// Null after Unload.
        /// </summary>
        public string LocalRepositoryId => localRepositoryId;

        /// <summary>
        /// Indication that the local storage was loaded successfully and can serve data
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded; }
            private set { isLoaded = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Create a new empty database
        /// </summary>
        /// <param name="localRepositoryName">Name of the local repository</param>
        public void Create(string localRepositoryName)
        {
            logger.LogDebug("Called. From constructor, localRepo name: {0}, isLoaded: {1}.", localRepositoryName, IsLoaded);

            if (IsLoaded)
            {
                logger.LogError("Create, Calling create while repository is already loaded.");
                throw new InvalidOperationException();
            }

            logger.LogDebug("Create, Creating local content.");

            Content content = CreateContent(localRepositoryName, null);

            logger.LogDebug("Create, Content created.");

            // save the empty database to the content store
            logger.LogDebug("Create, Saving.");

            contentStore.Save(content);

            logger.LogDebug("Create, Content saved");


            // load the repository contents to memory
            logger.LogDebug("Create, Loading.");
            // Save runs first, so Load reads back the content just created rather than older
            // stored content.
            Load();

            logger.LogDebug("Create, Repository created and loaded.");
        }

        /// <summary>
        /// Loads the repository
        /// </summary>
        public void Load()
        {
            logger.LogDebug("Called. IsLoaded state: {0}", IsLoaded);

            if (IsLoaded)
            {
                logger.LogError("Load, Calling create while repository is already loaded.");
                throw new InvalidOperationException();
            }

            logger.LogDebug("Load. Loading from secret provider");

            // load content
            Content content = contentStore.Load();

            logger.LogDebug("Load. Populating caches");

            // Populate DB and caches.
            ApplyContent(content);

            // The flag is set only after ApplyContent succeeds. If loading throws, the service
            // stays unloaded and Load can be called again.
            IsLoaded = true;

            logger.LogDebug("Load. Instance loaded from secret provider.");
        }

        /// <summary>
        /// Unloads the local store
        /// </summary>
        public void Unload()
        {
            if (IsLoaded == false)
            {
                throw new InvalidOperationException();
            }

            // The dictionaries are replaced rather than cleared. Any reference taken before Unload
            // keeps the old data.
            IsLoaded = false;

            repositories = new ConcurrentDictionary<string, SecretRepository>();
            folders = new ConcurrentDictionary<string, SecretFolder>();
            secrets = new ConcurrentDictionary<string, Secret>();
            recentSecrets = new ConcurrentDictionary<string, RecentSecret>();

            foldersByParent = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();
            childSecretsByParentId = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();
            favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();


            userSettings = null;

            localRepositoryId = null;
        }

        /// <summary>
        /// Save content to store.
        /// Serialization and write is done async.
        /// </summary>
        public void Save()
        {
            // The task is not awaited, so Save returns before the write finishes, and any
            // exception stays on the discarded task instead of reaching the caller.
            Task.Run(InitializeAsync);
        }

        /// <summary>
        /// Get all repositories
        /// </summary>
        /// <returns>List of repositories</returns>
        public IEnumerable<SecretRepository> GetRepositories()
        {
            // Values is a snapshot taken now. ResolveRepository runs only while the result is
            // enumerated, and runs again on each enumeration.
            return repositories.Values.Select(ResolveRepository);
        }

        /// <summary>
        /// Add repository
        /// </summary>
        /// <param name="repositoryToAdd">Repository object</param>
        /// <returns>repository object</returns>
        public SecretRepository AddRepository(SecretRepository repositoryToAdd)
        {
            if (string.IsNullOrEmpty(repositoryToAdd.Name))
            {
                throw new InvalidOperationException();
            }

            SecretRepository repositoryClone = MapRepository(repositoryToAdd);

            // The id is set on the clone only, so the caller's object is never changed. A second
            // clone is returned below so the caller cannot reach the stored instance.
            repositoryClone.Id = GenerateId();

            // When adding a LOCAL repository we create a new LOCAL repository
            // When adding a Secret Server repository we check if we need to store credentials in local cache
            if (repositoryClone is SecretServerRepository secretServerRepository)
            {
                // Credentials are stripped from the stored clone, never from the caller's object.
                if (!secretServerRepository.StoreCredentialsInLocalStorage)
                {
                    secretServerRepository.UserName = null;
                    secretServerRepository.Password = null;
                }
            }
            else if (repositoryClone is LocalRepository)
            {
                localRepositoryId = repositoryClone.Id;
                // Adding a local repository makes it the current local repository and starts its
                // folders, secrets, indexes and favorites empty. Earlier repository entries stay
                // in repositories.
                folders = new ConcurrentDictionary<string, SecretFolder>();
                secrets = new ConcurrentDictionary<string, Secret>();
                foldersByParent = new ConcurrentDictionary<string, ConcurrentDictionary<string, SecretFolder>>();
                childSecretsByParentId = new ConcurrentDictionary<string, ConcurrentDictionary<string, Secret>>();
                favorites = new ConcurrentDictionary<string, SecretRepositoryEntity>();
            }

            repositories[repositoryClone.Id] = repositoryClone;

            return MapRepository(repositoryClone);
        }

        /// <summary>
        /// Add secret to local storage.
        /// Thrown exception in any of the next cases:
        /// 1. Parent ID is set but not exist.
        /// 2. Repository ID is empty or not the local repository.
        /// 3. Name is empty.
        /// </summary>
        /// <param name="secret">Secret object to add.</param>
        /// <returns></returns>
        public Secret AddSecret(Secret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException("secret was null");
            }

            // Exceptions if secret not valid
            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                secret.SecretRepositoryId != localRepositoryId ||
                string.IsNullOrEmpty(secret.Name))
            {
                throw new InvalidOperationException();
            }

            if (secret.ParentFolderId != null)
            {
                // Exception because the requested parent doesn't exist
                if (!folders.ContainsKey(secret.ParentFolderId))
                {
                    throw new InvalidOperationException();
                }
            }

            // If saving credentials is not allowed, then delete them from secret before adding secret to cache
            if (!appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                // This clears the caller's own instance, before it is cloned.
                ClearSecretCredentials(secret);
            }

            // Clone is required because Folder paths are set below
            secret = MapSecret(secret);

            // Paths are set on the clone that is returned. A separate clone is stored, so later
            // changes by the caller do not reach the cache.
            secret.FolderPath = GetFolderFullPath(secret);
            secret.FullPath = BuildFullPath(secret);
            secret.Id = GenerateId();

            // clone to store internal
            Secret toSave = MapSecret(secret);

            secrets[toSave.Id] = toSave;

            // The secret is first stored in secrets and then indexed under its parent.
            // DeleteSecret removes it in the reverse order.
            AddSecretToParent(toSave);

            return secret;
        }        

        /// <summary>
        /// Add a folder to local storage.
        /// Throws exception in any of the next cases:
        /// 1. Parent ID is set but not exist.
        /// 2. Repository ID is empty or not the local repository.
        /// 3. Name is empty.
        /// </summary>
        /// <param name="folderToCreate">Folder object to add.</param>
        /// <returns></returns>
        public SecretFolder AddFolder(SecretFolder folderToCreate)
        {
            if (string.IsNullOrEmpty(folderToCreate.SecretRepositoryId) ||
                folderToCreate.SecretRepositoryId != localRepositoryId ||
                string.IsNullOrEmpty(folderToCreate.Name))
            {
                throw new InvalidOperationException();
            }

            if (folderToCreate.ParentFolderId != null)
            {
                // folder not found
                if (!folders.ContainsKey(folderToCreate.ParentFolderId))
                {
                    throw new InvalidOperationException();
                }
            }

            // If saving credentials is not allowed, then delete them from folder before adding folder to cache
            if (!appSettings.IsSavingCredentialsForLocalSecretsAllowed)
            {
                ClearFolderCredentials(folderToCreate);
            }

            folderToCreate = mapper.Map<SecretFolder, SecretFolder>(folderToCreate);

            // The id is assigned after the paths are built, so path building cannot depend on this
            // folder's own id.
            folderToCreate.FolderPath = GetFolderFullPath(folderToCreate);
            folderToCreate.FullPath = BuildFullPath(folderToCreate);
            folderToCreate.Id = GenerateId();

            // clone to store internal
            SecretFolder toSave = mapper.Map<SecretFolder, SecretFolder>(folderToCreate);

            EnsureIndexes(toSave);

            // This is the same id as toSave.Id, because toSave was cloned after the id was set.
            folders[folderToCreate.Id] = toSave;

            AddFolderToParent(toSave);

            return folderToCreate;
        }

        /// <summary>
        /// Delete secret from local repository
        /// </summary>
        /// <param name="secret">Secret object to delete</param>
        public void DeleteSecret(Secret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException("secret is null");
            }

            if (string.IsNullOrEmpty(secret.SecretRepositoryId) ||
                secret.SecretRepositoryId != localRepositoryId)
            {
                throw new InvalidOperationException();
            }

            // Root-level secrets are indexed under the repository id, and nested ones under their
            // folder id.
            string secretParentId = secret.ParentFolderId ?? secret.SecretRepositoryId;

            // Removes the current secretId from the parent list of secrets
            if (childSecretsByParentId.TryGetValue(secretParentId, out var secretsDict))
            {
                secretsDict.TryRemove(secret.Id, out Secret removedSecret);
                // Prefer the stored instance from the parent index, so RemoveFavorite below sees
                // the cached object. Fall back to the caller's object when the parent index has no
                // entry, as happens for secrets reached from DeleteFolder.
                secret = removedSecret ?? secret;
            }

            // Remove secret from secrets cache
            if (!secrets.TryRemove(secret.Id, out _))
            {
                // By this point the secret has already been removed from its parent index, even
                // though it was missing from the cache.
                throw new SecretNotExistException(secret);
            }

            RemoveFavorite(secret);
        }

        /// <summary>
        /// Delete folder from local repository
        /// </summary>
        /// <param name="folder">Folder to delete</param>
        public void DeleteFolder(SecretFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }

            if (string.IsNullOrEmpty(folder.SecretRepositoryId) ||
                folder.SecretRepositoryId != localRepositoryId)
            {
                throw new InvalidOperationException();
            }

            // Existence is checked by id in the cache, not by comparing the whole object.
            if (!folders.ContainsKey(folder.Id))
            {
                throw new FolderNotExistException(folder);
            }

            // The passed folder is removed from favorites here. Each stored descendant, including
            // this folder's stored instance, is removed again in the loop below.
            RemoveFavorite(folder);

            // get folder parent folder id
            string parentId = folders[folder.Id].ParentFolderId ?? folder.SecretRepositoryId;

            // Look for the parent dictionary of the given folder
            if (foldersByParent.TryGetValue(parentId, out ConcurrentDictionary<string, SecretFolder> parent2ChildrenFoldersDictionary))
            {
                parent2ChildrenFoldersDictionary.TryRemove(folder.Id, out _);
            }

            // Depth-first walk that collects this folder and every descendant. Descendants are
            // pushed onto the second stack after their ancestors, so popping it removes children
            // before parents.
            Stack<string> folderStack = new Stack<string>();
            folderStack.Push(folder.Id);

            Stack<string> collectFoldersForDeletion = new Stack<string>();

            while (folderStack.Count > 0)
            {
                string curId = folderStack.Pop();

                collectFoldersForDeletion.Push(curId);

                // Look for the parent dictionary of the given folder
                // Iterate over the child list
                // Remove a child, and add it onto the stack
                if (foldersByParent.TryGetValue(curId, out parent2ChildrenFoldersDictionary))
                {
                    // Keys are copied first so the walk does not enumerate a dictionary that other
                    // calls may change.
                    parent2ChildrenFoldersDictionary.Keys.ToList().ForEach(_ =>
                    {
                        folderStack.Push(_);
                    });
                }

            }

            // Delete the folders
            while (collectFoldersForDeletion.Count > 0)
            {
                string curId = collectFoldersForDeletion.Pop();

                // This reuses the parameter variable. A failed TryRemove means the id is already
                // gone, and that entry is skipped.
                if (folders.TryRemove(curId, out folder))
                {
                    RemoveFavorite(folder);

                    // The child index is only dropped here. Each child folder is removed by its
                    // own entry in the collected stack.
                    foldersByParent.TryRemove(curId, out var dict);

                    // The child-secret index is detached before its secrets are deleted.
                    // DeleteSecret then finds no parent entry, falls through to removing the
                    // secret from the secrets cache, and this loop never enumerates a dictionary
                    // it changes.
                    childSecretsByParentId.TryRemove(curId, out var childrenSecrets);

                    if (childrenSecrets != null)
                    {
                        childrenSecrets.Values.Select(_ => _.Id)
                            .ToList()
                            .ForEach(curSecretId =>
                            {
                                DeleteSecret(childrenSecrets[curSecretId]);
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Get secret
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">throw when id is null or empty.</exception>
        /// <exception cref="EntityNotFoundException">throw when id is not found in cache</exception>
        public Secret GetSecret(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("secret id");
            }

            if (!secrets.TryGetValue(id, out Secret secret))
            {
                throw new EntityNotFoundException();
            }

            // Returns a clone so callers cannot change cached state. GetFolder, GetRepository and
            // GetUserSettings follow the same rule.
            return MapSecret(secret);
        }

        /// <summary>
        /// Get folder
        /// </summary>
        /// <param name="id">folder id</param>
        /// <returns>Folder object</returns>
        /// <exception cref="ArgumentException">throw when id is null or empty.</exception>
        /// <exception cref="EntityNotFoundException">throw when id is not found in cache</exception>
        public SecretFolder GetFolder(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("folder id");
            }

            if (!folders.TryGetValue(id, out var folder))
            {
                throw new EntityNotFoundException();
            }

            return mapper.Map<SecretFolder, SecretFolder>(folder);
        }

        /// <summary>
        /// Get repository
        /// </summary>
        /// <param name="id">repository id</param>
        /// <returns>repo object</returns>
        /// <exception cref="ArgumentException">throw when id is null or empty.</exception>
        /// <exception cref="EntityNotFoundException">throw when id is not found in cache</exception>
        public SecretRepository GetRepository(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("repository id");
            }

            if (!repositories.TryGetValue(id, out var repo))
            {
                throw new EntityNotFoundException();
            }

            return MapRepository(repo);
        }

        /// <summary>
        /// Check if repository with given id exist.
        /// </summary>
        /// <param name="id">repository id</param>
        /// <returns>True if found</returns>
        /// <exception cref="ArgumentException">throw when id is null or empty.</exception>
        public bool ContainsRepository(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("repository id");
            }

            return repositories.TryGetValue(id, out var repo);
        }

        /// <summary>
        /// Update user settings
        /// </summary>
        /// <param name="settings">User settings object</param>
        public void UpdateUserSettings(UserSettings settings)
        {
            // Stores a copy, so later changes to the argument are not seen here.
            userSettings = mapper.Map<UserSettings, UserSettings>(settings);
        }

        /// <summary>
        /// Get user settings
        /// </summary>
        /// <returns>UserSettings object</returns>
        public UserSettings GetUserSettings()
        {
            return mapper.Map<UserSettings, UserSettings>(userSettings);
        }

        /// <summary>
        /// Deletes all credentials for local repository secrets
        /// </summary>
        public void ClearAllSecretsCredentials()
        {
            // Changes the stored instances in place, so the cleared credentials are what later
            // reads and saves see.
            foreach (Secret secret in secrets.Values)
            {
                ClearSecretCredentials(secret);
            }

            foreach (SecretFolder folder in folders.Values)
            {
                ClearFolderCredentials(folder);
            }
        }

        /// <summary>
        /// Deletes all credentials for Secret Server repository secrets
        /// </summary>
        public void ClearAllSecretServerCredentials()
        {
            repositories.Values.ToList().ForEach(secretRepo =>
            {
                if (secretRepo is SecretServerRepository secretServerRepository)
                {
                    // Turning the flag off as well as clearing the values keeps the stored
                    // repositories consistent with the rule applied in AddRepository.
                    secretServerRepository.StoreCredentialsInLocalStorage = false;
                    secretServerRepository.UserName = null;
                    secretServerRepository.Password = null;
                }
            });
        }
        #endregion
    }
}
