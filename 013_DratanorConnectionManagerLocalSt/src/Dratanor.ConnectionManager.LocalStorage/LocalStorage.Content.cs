/*
 * Upgrades loaded content from older storage versions, rebuilds a saveable Content snapshot from
 * the in-memory indexes, keeps those indexes up to date and serves paged folder and secret
 * listings. The indexes are concurrent dictionaries keyed by id: folders, secrets, repositories
 * and favorites, plus per-parent maps of child folders and child secrets. EnsureIndexes creates a
 * folder's or repository's per-parent maps so that children can later be found under its id. Both
 * paging methods follow the same order: gather candidates, filter, count the total, order, then
 * slice.
 */
using System.Collections.Concurrent;
using System.Reflection;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Enums;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Extentions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Newtonsoft.Json;

namespace LocalStorageServices
{
    internal partial class LocalStorageService : ILocalStorage
    {
        /// <summary>
        /// The version blocks are cumulative: version 3.0 content passes through every block, while
        /// 3.3 content runs only the 3.4-and-below, 3.5-and-below and 3.6-and-below blocks. Content
        /// is changed in place, and isContentUpdated reports whether any block ran.
        /// </summary>
        private void MigrateLegacyContent(Content content, out bool isContentUpdated)
        {
            isContentUpdated = false;

            // there was no folders entity in 3.0
            if (content.Version == Version30)
            {
                isContentUpdated = true;
                // Every local secret is placed under the root default tag.
                content.LocalRepository.Secrets.ForEach(secret => { secret.FolderPath = Consts.RootDefaultTag; });
            }

            if (content.Version == Version30 || content.Version == Version31)
            {
                isContentUpdated = true;
                // Only repositories without a parent are allowed to be roots.
                content.Repositories.ForEach(c => c.CanBeRoot = c.ParentId == null);
            }

            if (content.Version == Version30 || content.Version == Version31 || content.Version == Version32)
            {
                isContentUpdated = true;
                content.Repositories.ForEach(c => c.IsTrialMode = false);
            }

            if (content.Version == Version30 ||
                content.Version == Version31 ||
                content.Version == Version32 ||
                content.Version == Version33 ||
                content.Version == Version34)
            {
                // fix Secret Server Credentials incorrect bindings in get version 3.4 and less
                content.LocalRepository.Secrets.Select(x => x.Credentials)
                    .OfType<SecretServerCredentials>()
                    .ToList()
                    .ForEach(CopyTemplateName);

                // Folder credentials get the same copy as secret credentials, from
                // SecretTempleteName into SecretTemplateName.
                content.LocalRepository.Folders.Select(x => x.Credentials)
                    .OfType<SecretServerCredentials>()
                    .ToList()
                    .ForEach(CopyTemplateName);

                isContentUpdated = true;
            }

            if (content.Version == Version30 ||
                content.Version == Version31 ||
                content.Version == Version32 ||
                content.Version == Version33 ||
                content.Version == Version34 ||
                content.Version == Version35)
            {
                // Set default UserSettings
                if (content.UserSettings == null)
                {
                    // Default user settings are used only when none were stored. Existing settings
                    // are kept, and only their missing terminal colors are filled in below.
                    content.UserSettings = appSettings.DefaultUserSettings;
                }

                // This reads SshSettings from whichever settings object is present, stored or
                // default.
                var sshSettings = content.UserSettings.SshSettings;

                if (sshSettings.TerminalColors == null)
                {
                    sshSettings.TerminalColors = appSettings.DefaultUserSettings.SshSettings.TerminalColors;
                }

                isContentUpdated = true;
            }

            if (content.Version == Version30 ||
                content.Version == Version31 ||
                content.Version == Version32 ||
                content.Version == Version33 ||
                content.Version == Version34 ||
                content.Version == Version35 ||
                content.Version == Version36)
            {
                // Versions up to 3.6 stop here, so the OS check below runs only for versions
                // outside this list.
                isContentUpdated = true;
                return;
            }

            // If no block above ran, the flag is still false at this point. It stays false when
            // the content was saved on the same OS or has no local repository.
            var os = GetCurrentOsType();
            if (content.OsType == os || content.LocalRepository == null)
            {
                return;
            }

            // OfType is lazy, so the filter runs when the foreach below enumerates it.
            var settings = content.LocalRepository.Secrets.OfType<SshSecret>();
            // After an OS change, all user settings are replaced with defaults rather than merged.
            content.UserSettings = appSettings.DefaultUserSettings;
            var ssh = content.UserSettings.SshSettings;

            // Each SSH secret's tunnels are reset to the default settings' tunnels.
            foreach (var sshSettings in settings)
            {
                // Set Default tunnel
                sshSettings.Tunnels = ssh.Tunnels;
            }

            isContentUpdated = true;
        }

        private OsType GetCurrentOsType()
        {
            // Only two values come out: Mac when IsMacApp is set, otherwise Windows.
            return appSettings.IsMacApp ? OsType.Mac : OsType.Windows;
        }

        private void CopyTemplateName(SecretServerCredentials credentials)
        {
            // Null credentials are skipped.
            if (credentials != null)
                credentials.SecretTemplateName = credentials.SecretTempleteName;
        }

        private Content BuildContent()
        {
            // The snapshot stamps the current OS, so a later load on the other OS triggers the
            // tunnel reset in MigrateLegacyContent.
            var content = new Content
            {
                UserSettings = userSettings,
                Repositories = repositories.Values.Select(ConvertRepositoryModel).ToList(),
                RecentSecrets = GetLatestRecentSecrets().ToList(),
                OsType = GetCurrentOsType(),
                CmVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                BackupTime = backupTime,
                Version = StringResources.ReadString(2595),
            };

            // With no local repository id, LocalRepository stays unset. MigrateLegacyContent
            // handles that null case when content is loaded again.
            if (!string.IsNullOrEmpty(localRepositoryId))
            {
                content.LocalRepository = new LocalSecretRepository
                {
                    Id = localRepositoryId,
                    Folders = new List<SecretFolder>(folders.Values),
                    Secrets = new List<Secret>(secrets.Values),
                };
            }

            return content;
        }

        private void AddFavorite(SecretRepositoryEntity entity)
        {
            // The indexer overwrites any entry with the same id, so adding twice keeps one entry.
            favorites[entity.Id] = entity;
        }

        private void RemoveFavorite(SecretRepositoryEntity entity)
        {
            // Removing an id that is not present does nothing.
            favorites.TryRemove(entity.Id, out _);
        }

        private void AddFolderToIndexes(SecretFolder entity)
        {
            // The folder's own child maps are created before it is registered, so lookups under
            // its id find empty maps instead of nothing.
            EnsureIndexes(entity);
            folders[entity.Id] = entity;
            AddFolderToParent(entity);

            if (entity.IsFavorite)
            {
                AddFavorite(entity);
            }
        }

        private void EnsureIndexes(SecretFolder entity)
        {
            // Maps that already exist are kept, so children already indexed under this id survive
            // when the folder is added again.
            if (!foldersByParent.ContainsKey(entity.Id))
            {
                foldersByParent[entity.Id] = new ConcurrentDictionary<string, SecretFolder>();
            }

            if (!childSecretsByParentId.ContainsKey(entity.Id))
            {
                childSecretsByParentId[entity.Id] = new ConcurrentDictionary<string, Secret>();
            }
        }

        /// <summary>
        /// Repositories get the same per-parent maps because folders and secrets can sit directly
        /// under a repository id.
        /// </summary>
        private void EnsureIndexes(SecretRepository repository)
        {
            if (!foldersByParent.ContainsKey(repository.Id))
            {
                foldersByParent[repository.Id] = new ConcurrentDictionary<string, SecretFolder>();
            }

            if (!childSecretsByParentId.ContainsKey(repository.Id))
            {
                childSecretsByParentId[repository.Id] = new ConcurrentDictionary<string, Secret>();
            }
        }

        private void AddSecretToIndexes(Secret entity)
        {
            // Secrets get no child maps because nothing is indexed under a secret.
            secrets[entity.Id] = entity;
            AddSecretToParent(entity);

            if (entity.IsFavorite)
            {
                AddFavorite(entity);
            }
        }

        private void AddRepositoryToIndexes(SecretRepository entity)
        {
            EnsureIndexes(entity);
            repositories[entity.Id] = entity;
        }

        /// <summary>
        /// This is a depth-first pre-order walk: the folder itself is added first, then each
        /// child's subtree. For A with children B and C, where B has child D, the result is A, B,
        /// D, C, with sibling order following dictionary enumeration.
        /// </summary>
        private void CollectSubfolders(SecretFolder folder, List<SecretFolder> results)
        {
            results.Add(folder);
            if (foldersByParent.TryGetValue(GetFolderId(folder), out var parentFolder))
            {
                foreach (var f in parentFolder.Values)
                {
                    CollectSubfolders(f, results);
                }
            }
        }

        /// <summary>
        /// total counts all filtered folders, while totalInPage counts everything up to Offset +
        /// PageSize, including the skipped part. Example: 25 filtered, Offset 10, PageSize 10 gives
        /// total 25, totalInPage 20, and items 10 to 19 returned. With Offset 20, totalInPage
        /// becomes 25 and 5 items are returned.
        /// </summary>
        private List<SecretFolder> GetFoldersPage(GetEntitiesRequest request, out int totalInPage, out int total)
        {
            total = totalInPage = 0;

            var result = new List<SecretFolder>();
            // A secrets-only request returns an empty list with both counts at zero.
            if (request.ReturnSecretsOnly)
            {
                return result;
            }

            IEnumerable<SecretFolder> folders = result;
            if (request.IncludeSubfolders)
            {
                CollectSubfolders(request.Folder, result);
                // This drops the requested folder itself, which CollectSubfolders always adds
                // first.
                result.RemoveAt(0);
            }
            else
            {
                // Without subfolders only direct children are listed. If no map exists, folders
                // stays the empty list.
                if (foldersByParent.TryGetValue(GetFolderId(request.Folder), out var folderById))
                {
                    folders = folderById.Values;
                }
            }

            folders = folders.Filter(request);

            // folders is a lazy sequence, so Filter runs again for this Count, the Count below and
            // the final Skip.
            total = folders.Count();

            folders = folders.Order(request).Take(request.Offset + request.PageSize);
            totalInPage = folders.Count();

            var foldersPage = folders.Skip(request.Offset);

            // The page is passed through the mapper before it is returned.
            return mapper.Map<IEnumerable<SecretFolder>>(foldersPage).ToList();
        }

        /// <summary>
        /// Paging uses the offset and limit arguments, not request.Offset or PageSize. total counts
        /// every filtered secret before slicing.
        /// </summary>
        private List<Secret> GetSecretsPage(GetEntitiesRequest request, int offset, int limit, out int total)
        {
            total = 0;
            var result = new List<Secret>();

            IEnumerable<Secret> secrets = result;
            if (request.Folder != null)
            {
                if (request.IncludeSubfolders)
                {
                    var foldersResult = new List<SecretFolder>();
                    // Unlike the folder page, the requested folder stays in this list, so its own
                    // secrets are included along with those of all descendants.
                    CollectSubfolders(request.Folder, foldersResult);
                    foreach (var folder in foldersResult)
                    {
                        if (childSecretsByParentId.TryGetValue(folder.Id, out var folderById))
                        {
                            result.AddRange(folderById.Values);
                        }
                    }
                }
                else
                {
                    if (childSecretsByParentId.TryGetValue(request.Folder.Id, out var folderById))
                    {
                        secrets = folderById.Values;
                    }
                    else
                    {
                        // A folder with no secret map gives an empty page and a total of zero.
                        return result;
                    }
                }
            }
            else
            {
                // With no folder in the request, all secrets are candidates.
                secrets = this.secrets.Values;
            }

            secrets = secrets.Filter(request);

            total = secrets.Count();

            secrets = secrets.Order(request).Skip(offset).Take(limit);

            // Each secret on the page is converted through ConvertSecretModel.
            return secrets.Select(ConvertSecretModel).ToList();
        }
    }
}
