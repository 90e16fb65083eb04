/*
 * Keeps the local secret store's repositories, secrets, folders, recent secrets and favorites in
 * in-memory collections, and exposes update, add, delete, query and paging operations over them.
 * Updates copy the incoming values onto the stored instance found by Id and return a mapped result
 * rather than the stored object. ApplyContent loads a deserialized Content into these collections
 * after legacy migration, saves at once if the migration flagged a mismatch, and may then run
 * BackupLocalStorage. That backup copies the storage files into a folder named by version and
 * timestamp, then starts an asynchronous save. Deleting the local repository sets the local
 * collections to null, so later local reads depend on them being rebuilt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Configurations;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Resources;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace LocalStorageServices
{
    internal partial class LocalStorageService : ILocalStorage
    {
        /// <summary>
        /// Update an existing secret.
        /// </summary>
        /// <param name="secret">Secret instance.</param>
        /// <returns>Return an updated secret.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="secret" />.SecretRepositoryId is null or
        /// does not match the current repository Id.</exception>
        public Secret UpdateSecret(Secret secret)
        {
            // The secret must belong to the local repository (non-empty SecretRepositoryId equal
            // to localRepositoryId) and must have a name; otherwise an InvalidOperationException
            // with no message is thrown.
            if (string.IsNullOrEmpty(secret.SecretRepositoryId)
                || secret.SecretRepositoryId != localRepositoryId
                || string.IsNullOrEmpty(secret.Name))
            {
                throw new InvalidOperationException();
            }

            // Credentials are stripped from the incoming secret before anything is copied, but
            // only when policy forbids saving them and the secret carries credentials of a type
            // other than None.
            if (!appSettings.IsSavingCredentialsForLocalSecretsAllowed
                && secret.Credentials != null && secret.Credentials.CredentialsType != CredentialsType.None)
            {
                // Clear credentials if saving credentials is not allowed.
                ClearSecretCredentials(secret);
            }

            // The stored instance is looked up by Id and updated in place rather than replaced;
            // the caller's object is never put into the secrets collection.
            Secret oldSecret = secrets[secret.Id];
            CopySecretProperties(secret, oldSecret);
            // FullPath is rebuilt after the copy, so a changed Name or ParentFolderId shows up in
            // the returned path.
            this.SaveEntity(oldSecret);
            oldSecret.FullPath = BuildFullPath(oldSecret);
            // The caller receives the result of MapSecret, not the stored instance itself.
            return this.MapSecret(oldSecret);
        }

        /// <summary>
        /// Update a repository.
        /// </summary>
        /// <param name="repository">Repository instance to update.</param>
        /// <returns>Return updated repository.</returns>
        public SecretRepository UpdateRepository(SecretRepository repository)
        {
            // Only Id and Name are checked; this method does not save anything itself.
            if (string.IsNullOrEmpty(repository.Id) || string.IsNullOrEmpty(repository.Name))
            {
                throw new InvalidOperationException();
            }

            // As with secrets, the stored repository is looked up by Id and receives the incoming
            // values through CopyRepository.
            SecretRepository serverRepository = repositories[repository.Id];
            this.CopyRepository(repository, serverRepository);

            // The clearing runs after the copy, so it applies to the stored Secret Server
            // repository: when it is not set to store credentials in local storage, any user name
            // and password just copied in are dropped.
            if (serverRepository is SecretServerRepository ssRepository && !ssRepository.StoreCredentialsInLocalStorage)
            {
                ssRepository.UserName = null;
                ssRepository.Password = null;
            }

            return this.MapRepository(serverRepository);
        }

        /// <summary>
        /// Add a secret to the list of recently connected secrets.
        /// </summary>
        /// <param name="secret">Recent secret instance.</param>
        /// <returns>Return instance of <see cref="RecentSecret"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="secret" /> is null.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="secret" />.SecretRepositoryId is null or empty,
        /// or <paramref name="secret" />.Id is null or empty, or <paramref name="secret" />.Name is null or empty.
        /// </exception>
        public RecentSecret AddRecentSecret(RecentSecret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            // A recent entry also needs a ConnectedOn value, since it records when the connection
            // happened.
            if (string.IsNullOrEmpty(secret.SecretRepositoryId)
                || string.IsNullOrEmpty(secret.Id)
                || string.IsNullOrEmpty(secret.Name)
                || secret.ConnectedOn == null)
            {
                throw new InvalidOperationException();
            }

            // Works as an upsert keyed by GetStorageKey. A new key stores a mapper copy, so later
            // changes to the caller's object do not reach the collection. An existing key is
            // overwritten in place.
            if (!recentSecrets.TryGetValue(secret.GetStorageKey(), out RecentSecret oldSecret))
            {
                oldSecret = mapper.Map<RecentSecret, RecentSecret>(secret);
                // The TryAdd result is ignored: if the same key is added concurrently in the
                // meantime, this copy is discarded.
                recentSecrets.TryAdd(oldSecret.GetStorageKey(), oldSecret);
            }
            else
            {
                mapper.Map(secret, oldSecret);
            }

            // Returns the caller's argument, not the stored copy.
            return secret;
        }

        /// <summary>
        /// Delete a secret from the list of recently connected secrets.
        /// </summary>
        /// <param name="secret">Recent secret instance.</param>
        /// <exception cref="ArgumentNullException"><paramref name="secret" /> is null.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="secret" />.SecretRepositoryId is null or empty,
        /// or <paramref name="secret" />.Id is null or empty.
        /// </exception>
        public void DeleteRecentSecret(RecentSecret secret)
        {
            if (secret == null)
            {
                throw new ArgumentNullException(nameof(secret));
            }

            if (string.IsNullOrEmpty(secret.SecretRepositoryId) || string.IsNullOrEmpty(secret.Id))
            {
                throw new InvalidOperationException();
            }

            // Removal is by storage key; a key that is not present is silently ignored.
            recentSecrets.TryRemove(secret.GetStorageKey(), out _);
        }

        /// <summary>
        /// Returns a collection of the recently connected secrets.
        /// </summary>
        /// <returns>Return <see cref="IEnumerable{RecentSecret}"/>.</returns>
        public IEnumerable<RecentSecret> GetRecentSecrets()
        {
            // Mapped and materialized with ToList, so the caller gets a snapshot that later
            // changes to the collection do not affect.
            return mapper.Map<IEnumerable<RecentSecret>>(GetLatestRecentSecrets()).ToList();
        }

        /// <summary>
        /// Get a list of repositories.
        /// </summary>
        /// <param name="secretRepositoryType">Filter the repositories by the type.</param>
        /// <returns>Return the list of repositories.</returns>
        public IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType)
        {
            // The query is deferred: the type filter and mapping run when the result is
            // enumerated, against the repositories present at that time.
            return
                repositories
                    .Values
                    .Where(x => x.Type == secretRepositoryType)
                    .Select(MapRepository);
        }

        /// <summary>
        /// Get a list of repositories.
        /// </summary>
        /// <param name="request">Get repositories request parameters.</param>
        /// <returns>Return the list of repositories.</returns>
        public GetRepositoriesResult GetRepositories(GetRepositoriesRequest request)
        {
            // The filter result is materialized before paging, so TotalCount counts every match
            // and not just one page.
            var repos = repositories.Values.Filter(request).ToList();

            // Ordering comes before paging. Example: with 45 matches, Offset 40 and PageSize 20,
            // five repositories are returned and TotalCount is 45.
            var resultRepos = repos.Order(request).Skip(request.Offset).Take(request.PageSize)
                .Select((entity) => this.ConvertRepository(entity)).ToList();

            return new GetRepositoriesResult
            {
                TotalCount = repos.Count,
                Repositories = resultRepos
            };
        }

        /// <summary>
        /// Delete a repository.
        /// </summary>
        /// <param name="repository">Repository instance to delete.</param>
        /// <exception cref="ArgumentNullException"><paramref name="repository"/> is null.</exception>
        /// <exception cref="InvalidOperationException"><paramref name="repository"/>.Id is null or empty.</exception>
        /// <exception cref="RepositoryNotExistException"><paramref name="repository"/> not exists in the storage.</exception>
        public void DeleteRepository(SecretRepository repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException(nameof(repository));
            }

            if (string.IsNullOrEmpty(repository.Id))
            {
                throw new InvalidOperationException();
            }

            // Removal comes before any other change, so an unknown Id throws
            // RepositoryNotExistException and leaves everything else as it was.
            if (!repositories.TryRemove(repository.Id, out _))
            {
                throw new RepositoryNotExistException(repository);
            }

            // Check if this is the local repository
            if (repository.Type == SecretRepositoryType.Local)
            {
                // The branch is chosen by the argument's Type. Recent entries with a null
                // repository id or the local id are collected with ToList before removal, so the
                // dictionary is not changed while its values are being read.
                recentSecrets.Values.Where(x =>
                    x.SecretRepositoryId == null || x.SecretRepositoryId == localRepositoryId).ToList().ForEach(x =>
                {
                    recentSecrets.TryRemove(x.GetStorageKey(), out _);
                });

                // Clear all In-memory collections
                localRepositoryId = null;
                // From here on the local collections are null; GetFavorites still returns an empty
                // sequence in this state.
                folders = null;
                secrets = null;
                childSecretsByParentId = null;
                foldersByParent = null;
                favorites = null;
                return;
            }

            // Only non-local repositories reach this call, because the local branch returns first.
            this.ClearRepositoryCredentials(repository.Id);
        }

        /// <summary>
        /// Returns a collection of the favorites secrets.
        /// </summary>
        /// <returns>Return <see cref="IEnumerable{SecretRepositoryEntity}"/>.</returns>
        public IEnumerable<SecretRepositoryEntity> GetFavorites()
        {
            // The null-conditional covers the state after the local repository is deleted, when
            // favorites is null.
            return favorites?.Values.Select(this.ConvertRepositoryEntity) ?? Enumerable.Empty<SecretRepositoryEntity>();
        }

        /// <summary>
        /// Builds the prefix, a backslash, and the entity's name. Example: a parent folder with
        /// FullPath "Repo\Servers" and Name "db1" gives "Repo\Servers\db1". A top-level entity in a
        /// repository with a null name gives "\db1".
        /// </summary>
        private string BuildFullPath(SecretRepositoryEntity storageEntity)
        {
            StringBuilder sb = new StringBuilder();
            // A nested entity relies on its parent folder's FullPath already being set.
            sb.Append(storageEntity.ParentFolderId == null
                ? this.repositories[storageEntity.SecretRepositoryId].Name ?? ""
                : this.folders[storageEntity.ParentFolderId].FullPath ?? "");
            sb.Append(@"\");
            sb.Append(storageEntity.Name);
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the prefix part of BuildFullPath, without the backslash or the folder's own
        /// name.
        /// </summary>
        private string GetFolderFullPath(SecretRepositoryEntity secretFolder)
        {
            return secretFolder.ParentFolderId == null
                ? this.repositories[secretFolder.SecretRepositoryId].Name ?? ""
                : this.folders[secretFolder.ParentFolderId].FullPath ?? "";
        }

        #region
        /// <summary>
        /// Tries suffixes 1, 2, 3 and so on after the revision separator, and returns the first
        /// path whose directory does not yet exist.
        /// </summary>
        private string GetUniqueBackupPath(string folderPath)
        {
            var versionPrefix = 1;

            while (Directory.Exists(folderPath + AppConstants.IsolatedFolderRevisionSeparator + versionPrefix))
            {
                versionPrefix++;
            }

            return folderPath + AppConstants.IsolatedFolderRevisionSeparator + versionPrefix;
        }

        private void CopyStorageFile(string fileName, string isolatedFolderPath)
        {
            var filePath = Path.Combine(appSettings.AppDataFolder, fileName);
            // A missing source file is skipped. File.Copy does not overwrite, so an existing
            // target throws, and the exception reaches BackupLocalStorage's catch.
            if (File.Exists(filePath))
            {
                File.Copy(filePath, Path.Combine(isolatedFolderPath, fileName));
            }
        }
        #endregion

        /// <summary>
        /// Starts with empty recent and repository lists and stamps the content with the executing
        /// assembly version, the storage format version and the OS type.
        /// </summary>
        private Content CreateContent(string localRepositoryName, UserSettings settings)
        {
            var content = new Content
            {
                UserSettings = settings,
                RecentSecrets = new List<RecentSecret>(),
                Repositories = new List<SecretRepository>(),
                OsType = GetCurrentOsType(),
                CmVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Version = AppConstants.CmStorageVersion
            };

            // check if we have local repository name passed by the caller
            if (!string.IsNullOrEmpty(localRepositoryName))
            {
                // The local repository entry and content.LocalRepository share one generated id,
                // and ApplyContent later reads that id into localRepositoryId. Without a name, no
                // local repository is created.
                var repositoryId = GenerateId();
                content.Repositories = new List<SecretRepository>
                {
                    new LocalRepository
                    {
                        Name = localRepositoryName,
                        Id = repositoryId,
                        IsAutoload = true
                    }
                };
                content.LocalRepository = new LocalSecretRepository
                {
                    Id = repositoryId
                };
            }

            return content;
        }

        private void ApplyContent(Content content)
        {
            // Migration runs first, so every later step sees migrated content; it also reports
            // whether a save is needed.
            MigrateLegacyContent(content, out bool isStorageCorrupted);

            // This stored version drives the backup decision. Empty content falls back to the
            // first released version, so a backup is triggered once the running version differs.
            lastBackupVersion = content.CmVersion;
            if (string.IsNullOrEmpty(lastBackupVersion))
            {
                // Set version to the first public/internal CM build
                lastBackupVersion = AppConstants.FirstCmVersion;
            }
            backupTime = content.BackupTime;
            localRepositoryId = content.LocalRepository?.Id;
            userSettings = content.UserSettings;

            // Repositories must be non-null here, unlike RecentSecrets and the local Folders and
            // Secrets lists, which are null-checked. They are loaded first because path building
            // looks up repository names.
            content.Repositories.ForEach(ProcessRepository);
            content.RecentSecrets?.ForEach(AddRecentSecretToIndex);

            if (content.LocalRepository != null)
            {
                // Folders load before secrets, which fits BuildFullPath reading a parent folder's
                // FullPath.
                content.LocalRepository.Folders?.ForEach(ProcessFolder);
                content.LocalRepository.Secrets?.ForEach(ProcessSecret);
            }

            // check if we got an error(version mismatch) and save changes to file
            if (isStorageCorrupted)
            {
                // The warnings before and after Save show whether the rewrite of the storage file
                // finished.
                logger.LogWarning("Detected CM version mismatch, content version: '{Error}', CM version: '{Error1}'," +
                 " OS type: '{Error2}', executing OS type: '{Error3}'. Saving to the file.",
                 content.Version,
                 AppConstants.CmStorageVersion,
                 content.OsType,
                 GetCurrentOsType());
                this.Save();
                logger.LogWarning("Saved the file after CM version mismatch, content version: '{Error}', CM version: '{Error1}'," +
                 " OS type: '{Error2}', executing OS type: '{Error3}'.",
                 content.Version,
                 AppConstants.CmStorageVersion,
                 content.OsType,
                 GetCurrentOsType());
            }

            // The backup check runs only after the content is fully applied, so it sees the loaded
            // backupTime and version.
            if (appSettings.SettingsAutoBackup)
            {
                BackupLocalStorage();
            }
        }

        /// <summary>
        /// Performs backup of local storage.
        /// </summary>
        private void BackupLocalStorage()
        {
            logger.LogDebug("Executing the operation 'ProceedWithBackup'");
            string backupInterval = appSettings.SettingsAutoBackupInterval;
            logger.LogDebug("Backup interval: {BackupInterval}", backupInterval);
            if (backupInterval == "*/0")
            {
                logger.LogDebug("Back-up is disabled.");
            }

            var cmVersion = Assembly.GetExecutingAssembly().GetName().Version;
            logger.LogDebug("CmVersion: {CmVersion}", cmVersion);
            logger.LogDebug("_cmVersion: {_CmVersion}", lastBackupVersion);
            bool shouldProceedWithBackup = false;
            DateTime utcNow = DateTime.UtcNow;
            // A version change forces a backup whatever the interval.
            if (cmVersion.ToString() != lastBackupVersion)
            {
                shouldProceedWithBackup = true;
            }
            else if (backupInterval == "*0 0 * * *")
            {
                // Weekly rule: back up when no backup is recorded or at least seven full days have
                // passed in UTC.
                if (backupTime == null || utcNow.Subtract(backupTime.Value).TotalDays >= 7)
                {
                    shouldProceedWithBackup = true;
                }
            }
            else if (backupInterval == "*0 0 1 * *")
            {
                // Monthly rule. Example: a backup on 20 March and now 5 April gives the same year,
                // the month equal to 3 + 1, and 5 April ≥ 20 March, so a backup runs. For a
                // December backup, the year comparison covers January onward.
                if (backupTime == null
                    || utcNow.Year > backupTime.Value.Year
                    || (utcNow.Month > backupTime.Value.Month + 1 && utcNow.Year == backupTime.Value.Year)
                    || (utcNow.Date >= backupTime.Value.Date && utcNow.Month == backupTime.Value.Month + 1 && utcNow.Year == backupTime.Value.Year)
                )
                {
                    shouldProceedWithBackup = true;
                }
            }
            else if (backupInterval.StartsWith("*/") && backupInterval.Length == 6)
            {
                // The two characters at positions 4 and 5 are read as minutes; if they are "15", a
                // backup runs once 15 minutes have passed. Text that is not a number gives no
                // backup.
                if (int.TryParse(backupInterval.Substring(4, 2), out int minutes))
                {
                    if (backupTime == null || utcNow.Subtract(backupTime.Value).TotalMinutes >= minutes)
                    {
                        shouldProceedWithBackup = true;
                    }
                }
            }

            if (shouldProceedWithBackup)
            {
                logger.LogDebug("Proceeding with backup");
                try
                {
                    // The folder is named after lastBackupVersion, the version being replaced,
                    // because it is only updated further down. The timestamp uses local time,
                    // while backupTime is in UTC.
                    var isolatedFolderPath =
                        Path.Combine(appSettings.AppDataFolder, AppConstants.IsolatedFolderName);
                    var timestamp = DateTime.Now.ToString(AppConstants.IsolatedFolderTimestampFormat);
                    var isolatedFolderFullPath = Path.Combine(isolatedFolderPath, lastBackupVersion, timestamp);
                    if (Directory.Exists(isolatedFolderFullPath))
                    {
                        // A collision within the same timestamp gets a numbered suffix instead of
                        // overwriting.
                        isolatedFolderFullPath = GetUniqueBackupPath(isolatedFolderFullPath);
                    }

                    Directory.CreateDirectory(isolatedFolderFullPath);

                    CopyStorageFile(appSettings.LocalStorageFileName, isolatedFolderFullPath);
                    CopyStorageFile(appSettings.AppSettingsFileName, isolatedFolderFullPath);
                    CopyStorageFile(appSettings.ApprovedSsUrlStorageFileName, isolatedFolderFullPath);
                    CopyStorageFile(appSettings.PublicKeyFingerprintStorageFileName,
                        isolatedFolderFullPath);
                    CopyStorageFile(appSettings.TlsValidationBypassStorageFileName,
                        isolatedFolderFullPath);
                    // The time and version are recorded only after every copy succeeds. Any
                    // exception skips these assignments and is only logged.
                    backupTime = utcNow;
                    lastBackupVersion = cmVersion.ToString();

                    // The save is started without awaiting, so this method returns before it
                    // finishes, and errors inside the task are not caught by the catch below.
                    Task task = SaveAsync(true);

                    logger.LogDebug("Executed the operation 'ProceedWithBackup'");
                }
                catch (Exception ex)
                {
                    logger.LogError("Exception: {Exception}", ex);
                }
            }
            else
            {
                logger.LogDebug("Skipping backup upon conditions");
            }

            logger.LogDebug("Executed the operation 'PerformBackup'");
        }
    }
}
