/*
 * Caches data from Secret Server for one repository: the folder tree, favorite secrets and
 * folders, shared secrets, secret templates and paged search results keyed by request. Connect may
 * be called once; it starts a background loop that loads folders once, then reloads favorites
 * every minute and shared secrets once at least ten minutes have passed. Each refresh fills a new
 * collection and then assigns it to the field, so readers see either the old set or the new one.
 * Most public readers first await favoritesCreationCompleted and throw or return empty if the
 * first pass failed. syncCache serializes building the folder cache and creating search entries,
 * and each search entry has its own semaphore around loading its pages.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.SecretServer.Models.Cache;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;
using SecretTemplate = Dratanor.ConnectionManager.SecretServer.Models.SecretTemplate;

namespace Dratanor.ConnectionManager.SecretServer
{
    internal sealed class SecretServerRepositoryCache : ISecretServerRepositoryCache
    {
        /// <summary>
        /// Smallest number of records asked for per server page in LoadItemsInCache; a page shorter
        /// than this is taken as the end of the results.
        /// </summary>
        private const int PageSize = 100;
        /// <summary>
        /// One minute between passes of the background favorites refresh.
        /// </summary>
        private const int UpdateFavoritesIntervalMs = 60000;
        /// <summary>
        /// Ten minutes. The check runs once per favorites pass, so shared secrets reload on the
        /// first pass after ten minutes have passed, with one-minute granularity.
        /// </summary>
        private const int UpdateSharedIntervalMs = 600000;

        /// <summary>
        /// Assigned only in GetFoldersCache, the first time it succeeds, and then reused by every
        /// caller.
        /// </summary>
        private FoldersCache foldersCache;
        /// <summary>
        /// Keyed by GetRequestHash. No entry is removed here, so a later call with the same request
        /// reuses the pages already fetched.
        /// </summary>
        private readonly ConcurrentDictionary<string, SearchItemsCacheEntry> itemsCache = new ConcurrentDictionary<string, SearchItemsCacheEntry>();
        /// <summary>
        /// The refresh replaces the whole dictionary; UpdateFavoriteSecret edits the current one in
        /// place.
        /// </summary>
        private ConcurrentDictionary<string, SecretServerSecret> favoriteSecretsCache = new ConcurrentDictionary<string, SecretServerSecret>();
        /// <summary>
        /// Null until a shared load succeeds.
        /// </summary>
        private ConcurrentBag<SecretServerSecret> sharedSecretsCache;
        private ConcurrentDictionary<string, SecretFolder> favoriteFoldersCache = new ConcurrentDictionary<string, SecretFolder>();
        /// <summary>
        /// Null until the first GetSecretTemplates call fills it.
        /// </summary>
        private SecretTemplate[] secretTemplatesCache;

        private readonly IAccessSecretServerAlgorythm accessSecretServer;
        /// <summary>
        /// One-slot semaphore used as an async lock around folder cache creation and search entry
        /// creation.
        /// </summary>
        private readonly SemaphoreSlim syncCache = new SemaphoreSlim(1, 1);
        private readonly IMapper mapper;
        private readonly ILogger<SecretServerRepositoryCache> log;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Completed once: true after the first favorites pass, false if the loop ends before that.
        /// Readers await it as a gate.
        /// </summary>
        private readonly TaskCompletionSource<bool> favoritesCreationCompleted = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed by the first shared load, with true on success or false on failure.
        /// </summary>
        private readonly TaskCompletionSource<bool> sharedCreationCompleted = new TaskCompletionSource<bool>();
        private Task updateFavoritesTask;
        /// <summary>
        /// Set only after a successful shared load, so a failed load is retried on the next pass.
        /// </summary>
        private DateTime? sharedSecretsLastUpdated;

        private SecretServerRepository repository;

        /// <summary>
        /// Maps SecretServerSecret property names to the SecretSummary names they come from, so
        /// LoadItemsInCache can turn a client sort column into a server one.
        /// </summary>
        private readonly Dictionary<string, string> secretsMapping;

        public SecretServerRepositoryCache(Func<IAccessSecretServerAlgorythm> client, IMapper mapper, ILogger<SecretServerRepositoryCache> log)
        {
            accessSecretServer = client.Invoke();
            this.mapper = mapper;
            this.log = log;
            // Built from the AutoMapper type map. Only property maps with both a source and a
            // destination member are kept.
            secretsMapping = mapper.ConfigurationProvider.FindTypeMapFor<SecretSummary, SecretServerSecret>().PropertyMaps
                           .Where(m => m.DestinationMember != null && m.SourceMember != null)
                           .ToDictionary(m => m.DestinationMember.Name, m => m.SourceMember.Name);
        }

        public async Task Connect(SecretRepository repository)
        {
            // A second Connect on the same instance throws.
            if (this.repository != null)
            {
                throw new InvalidOperationException();
            }

            // The argument must be a SecretServerRepository; any other type leaves the field null,
            // and later members dereference it.
            this.repository = repository as SecretServerRepository;

            await accessSecretServer.Connect(repository);

            // Not awaited, so Connect returns while the loop runs. Close awaits this task.
            updateFavoritesTask = StartUpdatingCache();
        }

        public async Task Close()
        {
            try
            {
                // Cancelling ends the Task.Delay or item loop inside StartUpdatingCache. That
                // method catches its own exceptions, so awaiting it here normally completes
                // quietly.
                cancelTokenSource.Cancel();

                await updateFavoritesTask;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Exception thrown while disposing embedded server.");
            }
        }

        public async Task<List<SecretTemplate>> GetSecretTemplates()
        {
            if (secretTemplatesCache != null)
            {
                // Returns a new list each time, so callers cannot change the cached array.
                return secretTemplatesCache.ToList();
            }

            var result = await accessSecretServer.ExecuteRequest(() =>
            {
                return accessSecretServer.Client.GetSecretTemplates();
            });


            var mappedTemplates = mapper.Map<IEnumerable<Models.SecretServer.SecretTempleteRecord>, IEnumerable<Models.SecretTemplate>>(result).ToList();

            // Later calls return this array without a server request.
            secretTemplatesCache = mappedTemplates.ToArray();

            return mappedTemplates;
        }

        private async Task StartUpdatingCache()
        {
            try
            {
                // Folders are loaded once, before the loop. If this fails, the general catch ends
                // the loop and the finally completes the gate with false, so gated readers throw
                // OperationCanceledException.
                var folders = await GetFoldersCache();

                while (true)
                {
                    cancelTokenSource.Token.ThrowIfCancellationRequested();

                    // Filled in a new dictionary and assigned afterwards, so readers never see a
                    // half-filled set.
                    var favoriteSecretsClosure = new ConcurrentDictionary<string, SecretServerSecret>();
                    await TryLoadFavoriteSecretsInCache(favoriteSecretsClosure, folders).ConfigureAwait(false);
                    favoriteSecretsCache = favoriteSecretsClosure;

                    var favoriteFoldersClosure = new ConcurrentDictionary<string, SecretFolder>();
                    await TryLoadFavoriteFoldersInCache(favoriteFoldersClosure, folders).ConfigureAwait(false);
                    favoriteFoldersCache = favoriteFoldersClosure;

                    var sharedSecrets = new ConcurrentBag<SecretServerSecret>();
                    // On the first pass there is no timestamp, so the load runs. If the last
                    // success was 61 seconds ago, 61000 ms is not above 600000, so the load is
                    // skipped.
                    if (!sharedSecretsLastUpdated.HasValue || (DateTime.Now.Subtract(sharedSecretsLastUpdated.Value).TotalMilliseconds > UpdateSharedIntervalMs))
                    {
                        // Started without awaiting, so it does not hold back the favorites gate.
                        // The loader assigns the new bag to sharedSecretsCache only when it
                        // succeeds.
                        _ = TryLoadSharedSecretsInCache(sharedSecrets, folders);
                    }

                    // True only on the first pass. SetResult on a completed source would throw,
                    // hence the check.
                    if (!favoritesCreationCompleted.Task.IsCompleted)
                    {
                        favoritesCreationCompleted.SetResult(true);
                    }

                    // Cancellation makes Delay throw OperationCanceledException, which leaves the
                    // loop through the first catch.
                    await Task.Delay(UpdateFavoritesIntervalMs, cancelTokenSource.Token).ConfigureAwait(false);

                    favoriteSecretsClosure = null;
                    favoriteFoldersClosure = null;
                }
            }
            catch (OperationCanceledException)
            {
                log.LogDebug("SS update favorites operation cancelled");
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Error in calling update favorites secrets, if this exists in the log, embedded server will be used");
            }
            finally
            {
                // Releases the gate with false if the loop ends before its first pass completes,
                // so waiting readers do not hang.
                if (favoritesCreationCompleted.Task.IsCompleted == false)
                {
                    favoritesCreationCompleted.SetResult(false);
                }
            }
        }

        private async Task TryLoadSharedSecretsInCache(ConcurrentBag<SecretServerSecret> sharedSecrets, FoldersCache folders)
        {
            try
            {
                var nativeShared = await accessSecretServer.ExecuteRequest(() =>
                {
                    // When all templates are loaded, null is sent; otherwise the template list
                    // goes to the server, and FilterSecret applies it again to the result.
                    return accessSecretServer.Client.GetSharedSecrets(repository.LoadAllTemplates ? null : repository.SecretTempletes);
                }).ConfigureAwait(false);

                var nativeSharedTemplated = repository.LoadAllTemplates ? nativeShared : nativeShared.Where(FilterSecret);

                foreach (var s in ProcessSecretRecords(nativeSharedTemplated, folders))
                {
                    // Checked for each record, so cancellation stops the fill before anything is
                    // assigned.
                    cancelTokenSource.Token.ThrowIfCancellationRequested();
                    sharedSecrets.Add(s);
                }

                // The bag is assigned only after all records are added.
                sharedSecretsCache = sharedSecrets;
                sharedSecretsLastUpdated = DateTime.Now;

                // Only the first outcome is recorded. Later loads update the cache and timestamp
                // but do not change the task's result.
                if (sharedCreationCompleted.Task.IsCompleted == false)
                {
                    sharedCreationCompleted.SetResult(true);
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is rethrown rather than logged as an ordinary failure.
                throw ex;
            }
            catch (Exception ex)
            {
                log.LogDebug(ex, "Exception filling shared secrets.");
            }
            finally
            {
                if (sharedCreationCompleted.Task.IsCompleted == false)
                {
                    sharedCreationCompleted.SetResult(false);
                }
            }
        }

        private async Task TryLoadFavoriteFoldersInCache(ConcurrentDictionary<string, SecretFolder> favoriteFolders, FoldersCache folders)
        {
            try
            {
                // While locked, the dictionary stays empty, and the caller still assigns it, so
                // favorite folders read as empty until a later pass.
                if (accessSecretServer.Connection.Repository.IsLocked)
                {
                    return;
                }

                var ids = await accessSecretServer.ExecuteRequest(() =>
                {
                    return accessSecretServer.Client.GetFavoriteFolders();
                }).ConfigureAwait(false);

                foreach (var id in ids)
                {
                    // Ids not found in the folder cache are skipped. The folder is the shared
                    // instance from the folder cache, so setting IsFavorite changes it for every
                    // holder.
                    if (folders.TryGetFolder(id, out var folder))
                    {
                        folder.IsFavorite = true;
                        favoriteFolders[id] = folder;
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                log.LogDebug(ex, "Exception filling favorite folders.");
            }
        }

        private async Task TryLoadFavoriteSecretsInCache(ConcurrentDictionary<string, SecretServerSecret> favoriteSecretsParameter, FoldersCache folders)
        {
            try
            {
                // Same as for folders: a locked repository yields an empty favorites set.
                if (repository.IsLocked)
                {
                    return;
                }

                var nativeFavoriteSecrets = await accessSecretServer.ExecuteRequest(() =>
                {// Получает Favorite и преобразует в SecretSummary
                    return accessSecretServer.Client.GetFavoriteSecrets();
                }).ConfigureAwait(false);

                var nativeFavoriteSecretsTemplated = repository.LoadAllTemplates ? nativeFavoriteSecrets : nativeFavoriteSecrets.Where(FilterSecret);

                foreach (var secret in ProcessSecretRecords(nativeFavoriteSecretsTemplated, folders))
                {
                    cancelTokenSource.Token.ThrowIfCancellationRequested();
                    secret.IsFavorite = true;
                    // Keyed by Id, so a secret returned twice is stored once, as the last copy.
                    favoriteSecretsParameter[secret.Id] = secret;
                }
            }
            catch (OperationCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                log.LogDebug(ex, "Exception filling favorite secrets.");
            }
        }

        /// <summary>
        /// Maps server summaries to SecretServerSecret and fills repository id and paths from the
        /// folder cache. It is shared by the favorite, shared and search loaders.
        /// </summary>
        private List<SecretServerSecret> ProcessSecretRecords(IEnumerable<SecretSummary> nativeSecrets, FoldersCache folders)
        {
            var items = new List<SecretServerSecret>();

            var secrets = mapper.Map<IEnumerable<SecretSummary>, IEnumerable<SecretServerSecret>>(nativeSecrets).ToList();

            secrets.ForEach(s =>
            {
                // Fill repository and paths.
                var parentFullPath = s.ParentFolderId != null
                    ? (folders.TryGetFolder(s.ParentFolderId, out var parentFolder) ? parentFolder.FullPath : null)
                    : (repository.Name ?? "");

                s.SecretRepositoryId = repository.Id;
                s.FullPath = parentFullPath + repository.GetPathSeparator() + s.Name;
                s.FolderPath = parentFullPath;
            });

            items.AddRange(secrets);

            return items;
        }

        private bool FilterSecret(SecretSummary secret)
        {
            // Compares the template id as a string with the repository's configured template list.
            return repository.SecretTempletes.Contains(secret.SecretTemplateId.ToString());
        }

        /// <summary>
        /// Same favorites refresh as the loop body, run on demand. Every exception, including the
        /// failed gate, is logged and not rethrown.
        /// </summary>
        public async Task UpdateFavoritesCache()
        {
            try
            {
                await favoritesCreationCompleted.Task.ConfigureAwait(false);

                if (!favoritesCreationCompleted.Task.Result)
                {
                    throw new OperationCanceledException();
                }

                var folders = await GetFoldersCache().ConfigureAwait(false);

                var favoriteSecrets = new ConcurrentDictionary<string, SecretServerSecret>();
                await TryLoadFavoriteSecretsInCache(favoriteSecrets, folders).ConfigureAwait(false);
                favoriteSecretsCache = favoriteSecrets;

                var favoriteFolders = new ConcurrentDictionary<string, SecretFolder>();
                await TryLoadFavoriteFoldersInCache(favoriteFolders, folders).ConfigureAwait(false);
                favoriteFoldersCache = favoriteFolders;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "");
            }
        }

        public async Task UpdateSharedSecretsCache()
        {
            try
            {
                // Gated on the favorites pass only. The shared gate is not awaited here.
                await favoritesCreationCompleted.Task.ConfigureAwait(false);

                if (!favoritesCreationCompleted.Task.Result)
                {
                    throw new OperationCanceledException();
                }

                var folders = await GetFoldersCache().ConfigureAwait(false);

                var sharedSecrets = new ConcurrentBag<SecretServerSecret>();
                // On success, the loader assigns this bag to sharedSecretsCache itself.
                await TryLoadSharedSecretsInCache(sharedSecrets, folders);
            }
            catch (Exception ex)
            {
                log.LogError(ex, "");
            }
        }

        public async Task<Tuple<List<SecretServerSecret>, int>> GetItems(GetEntitiesRequest request, int skip, int take)
        {
            var folders = await GetFoldersCache();

            var requestHash = GetRequestHash(request);
            // Read without the lock first; the lock is taken only when the entry is missing, and
            // the lookup is repeated inside so two racing callers end up with the same entry.
            var cache = itemsCache.GetValueOrDefault(requestHash);

            if (cache == null)
            {
                await syncCache.WaitAsync().ConfigureAwait(false);

                try
                {
                    if (itemsCache.TryGetValue(requestHash, out cache) == false)
                    {
                        cache = new SearchItemsCacheEntry();
                        itemsCache[requestHash] = cache;
                    }
                }
                finally
                {
                    // Released before any page is loaded, so different requests load at the same
                    // time. Calls with the same request wait on the entry's own SyncObject.
                    syncCache.Release();
                }
            }

            var items = await GetItems(cache, request, skip, take, folders).ConfigureAwait(false);

            return items;
        }

        public async Task<Tuple<List<SecretFolder>, int>> GetFolders(GetEntitiesRequest request, int skip, int take)
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                throw new OperationCanceledException();
            }

            var folders = await GetFoldersCache();

            // Either the whole subtree under request.Folder or only its direct children.
            IEnumerable<SecretFolder> candidates = request.IncludeSubfolders
                ? folders.GetFoldersTree(request.Folder)
                : folders.GetChildFolders(request.Folder);

            var foundFolders = candidates.Filter(request).ToList();

            // The count returned below comes from the full filtered list, not the page, so callers
            // can page through it.
            var pageFolders = foundFolders.Order(request).Skip(skip).Take(take).ToList();

            pageFolders.ForEach(
                f =>
                    {
                        // Sets the flag on the instances from the folder cache, using the
                        // favorites set current at the time of the call.
                        f.IsFavorite = this.favoriteFoldersCache.ContainsKey(f.Id);
                    });

            return new Tuple<List<SecretFolder>, int>(pageFolders, foundFolders.Count);
        }

        private async Task<Tuple<List<SecretServerSecret>, int>> GetItems(SearchItemsCacheEntry cache, GetEntitiesRequest request, int skip, int take, FoldersCache folders)
        {
            await cache.SyncObject.WaitAsync().ConfigureAwait(false);

            try
            {
                var foundItems = cache.Items.Skip(skip).Take(take).ToList();

                // Example: skip 100, take 50 and 120 cached items give 20 found. If 20 is below
                // request.PageSize and not everything is loaded, more is fetched and the slice is
                // taken again.
                if (foundItems.Count < request.PageSize && !cache.LoadedAllItems)
                {
                    // At least PageSize records per server call: a take of 20 asks for 100.
                    await LoadItemsInCache(cache, request, Math.Max(PageSize, take), folders).ConfigureAwait(false);
                    foundItems = cache.Items.Skip(skip).Take(take).ToList();
                }

                foundItems.ForEach(
                    i =>
                        {
                            i.IsFavorite = this.favoriteSecretsCache.ContainsKey(i.Id);
                        });

                // The total is the entry's Total, which LoadItemsInCache keeps updated, not the
                // length of this page.
                return new Tuple<List<SecretServerSecret>, int>(foundItems, cache.Total);
            }
            finally
            {
                cache.SyncObject.Release();
            }
        }

        private async Task LoadItemsInCache(SearchItemsCacheEntry cache, GetEntitiesRequest request, int take, FoldersCache folders)
        {
            // The request is copied, so the server sort and template settings below do not change
            // the caller's request or the cache key.
            var newRequest = mapper.Map<GetEntitiesRequest>(request);

            newRequest.TemplatesList = repository.SecretTempletes;
            newRequest.LoadAllTemplates = repository.LoadAllTemplates;

            // Sort column translation: a column not in the mapping becomes SecretId1 for Type and
            // Name for anything else. A mapped column becomes its source name, except
            // SecretSummaryPath, which is sent as Name.
            if (!secretsMapping.TryGetValue(request.SortColumn, out var mapping))
            {
                switch (request.SortColumn)
                {
                    case "Type":
                        {
                            // on new version of secret server on action Type we send 0 result, change SortColumn to Id if it is Type.
                            newRequest.SortColumn = "SecretId1";
                            break;
                        }
                    default:
                        {
                            newRequest.SortColumn = "Name";
                            break;
                        }
                }
            }
            else
            {
                if (mapping == "SecretSummaryPath")
                {
                    // on new version of secret server if we request by path, old version return error after search by path, so we send Name
                    mapping = "Name";
                }

                newRequest.SortColumn = mapping;
            }

            // Records can be dropped by the local template filter, so pages keep coming until at
            // least take matching records were added or the server runs out.
            var foundItemsCounter = 0;
            do
            {
                // Loop-local copies captured by the lambda passed to ExecuteRequest.
                var newRequest1 = newRequest;
                var cache1 = cache;

                var result = await accessSecretServer.ExecuteRequest(() =>
                {// Получает поиск и преобразует SecretsPage
                    return accessSecretServer.Client.GetSecretsPage(newRequest1, cache1.Offset, take);
                }).ConfigureAwait(false);
                var page = result.Item1;
                var secrets = repository.LoadAllTemplates ? page : page.Where(FilterSecret);

                foundItemsCounter += secrets.Count(); //announce new count to evaluate right value of 'total'

                cache.Items.AddRange(ProcessSecretRecords(secrets, folders)); //cache extended by more items

                // Advances by the server page size, not the filtered count, so the next request
                // continues after every record already seen, kept or not.
                cache.Offset += page.Count;

                // A short page, such as 40 when PageSize is 100, ends the search. The total then
                // becomes the number of records actually cached, after filtering.
                if (page.Count < PageSize)
                {
                    cache.Total = cache.Items.Count;
                    cache.LoadedAllItems = true;

                    break;
                }

                // Otherwise the total is the server's count. With template filtering on, this
                // count can include records that the local filter drops.
                cache.Total = result.Item2;
            }
            while (foundItemsCounter < take); // we may move ahead of users list if Templates-defined items were found
        }

        /// <summary>
        /// Gets unsorted SS system friendly request hash.
        /// </summary>
        private static string GetRequestHash(GetEntitiesRequest request)
        {
            // The listed fields are joined as they are. Skip, take and page size are not part of
            // the key, so every page of one search shares an entry.
            return $"{request.Folder?.Id}{request.SortColumn}{request.SortDirection}{request.FilterText}{request.ConnectionType?.Name}{request.ReturnOnlySharedSecrets}";
        }

        public async Task<IEnumerable<SecretServerSecret>> GetFavoriteSecrets()
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                throw new OperationCanceledException();
            }

            // Returns a snapshot list of the current favorites.
            return favoriteSecretsCache.Values.ToList();
        }

        public async Task<IEnumerable<SecretServerSecret>> GetSharedSecrets()
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                throw new OperationCanceledException();
            }

            // Shared readers wait on both gates: the first favorites pass, then the first shared
            // load.
            await sharedCreationCompleted.Task.ConfigureAwait(false);

            // If the first shared load failed and nothing was cached since, an empty list is
            // returned.
            if (!sharedCreationCompleted.Task.Result && sharedSecretsCache == null)
            {
                return new List<SecretServerSecret>();
            }

            var sharedSecrets = sharedSecretsCache.ToList();

            sharedSecrets.ForEach(
               i =>
               {
                   // Sets the flag on the cached instances themselves, using the current
                   // favorites.
                   i.IsFavorite = this.favoriteSecretsCache.ContainsKey(i.Id);
               });

            return sharedSecrets;
        }

        public async Task UpdateFavoriteSecret(SecretServerSecret secret)
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                // If the first pass failed, the change is dropped without an error.
                return;
            }

            if (!secret.IsFavorite)
            {
                favoriteSecretsCache.TryRemove(secret.Id, out _);
            }
            else
            {
                // Stores a mapped copy, so later changes to the caller's object do not reach the
                // cache. The server is not called.
                favoriteSecretsCache[secret.Id] = mapper.Map<SecretServerSecret>(secret);
            }
        }

        public async Task<IEnumerable<SecretFolder>> GetFavoriteFolders()
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                return new List<SecretFolder>();
            }

            return favoriteFoldersCache.Values.ToList();
        }

        public async Task UpdateFavoriteFolders(IEnumerable<string> ids)
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                return;
            }
            // Replaces the favorite folders with exactly the given ids and skips any id missing
            // from the folder cache.
            var folders = await GetFoldersCache().ConfigureAwait(false);

            var favoriteFolders = new ConcurrentDictionary<string, SecretFolder>();
            foreach (var id in ids)
            {
                if (folders.TryGetFolder(id, out var folder))
                {
                    folder.IsFavorite = true;
                    favoriteFolders[id] = folder;
                }
            }
            favoriteFoldersCache = favoriteFolders;
        }

        public async Task<SecretFolder> GetFolder(string id)
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                throw new OperationCanceledException();
            }

            var folders = await GetFoldersCache().ConfigureAwait(false);

            if (folders.TryGetFolder(id, out var folder))
            {
                // Changes the shared folder instance before returning it.
                folder.IsFavorite = this.favoriteFoldersCache.ContainsKey(folder.Id);
                return folder;
            }

            // An id missing from the folder cache throws a plain Exception.
            throw new Exception($"Cannot find folder with id {id} in cache.");
        }

        public async Task<IEnumerable<SecretFolder>> GetChildFolders(SecretFolder folder)
        {
            await favoritesCreationCompleted.Task.ConfigureAwait(false);

            if (!favoritesCreationCompleted.Task.Result)
            {
                throw new OperationCanceledException();
            }

            var foldersTree = await GetFoldersCache().ConfigureAwait(false);

            var items = foldersTree.GetChildFolders(folder);

            return items;
        }

        private async Task<FoldersCache> GetFoldersCache()
        {
            // The server fetch inside CreateFoldersCache runs while this lock is held, so a search
            // waiting to create its entry waits for it too.
            await syncCache.WaitAsync().ConfigureAwait(false);

            try
            {
                // If creation throws, the field stays null and the next call tries again.
                return foldersCache ?? (foldersCache = await CreateFoldersCache());
            }
            finally
            {
                syncCache.Release();
            }
        }

        private async Task<FoldersCache> CreateFoldersCache()
        {
            var cache = new FoldersCache();

            var folders = await GetFoldersFromServer();

            folders.ForEach(folder => cache.AddFolder(folder));

            return cache;
        }

        private async Task<List<SecretFolder>> GetFoldersFromServer()
        {
            var result = await accessSecretServer.ExecuteRequest(() =>
            {// Получает Folders
                return accessSecretServer.Client.GetFolders();
            });

            var folderList = mapper.Map<IEnumerable<FolderSummary>, IEnumerable<SecretFolder>>(result).ToList();

            folderList.ForEach(
                f =>
                    {
                        f.SecretRepositoryId = repository.Id;
                        // Example with repository Prod, separator "/" and server path A/B:
                        // FullPath becomes Prod/A/B and FolderPath becomes Prod/A. The separator
                        // always appears after the repository name, so LastIndexOf finds one.
                        f.FullPath = repository.Name + repository.GetPathSeparator() + f.FolderPath;
                        f.FolderPath = f.FullPath.Substring(0, f.FullPath.LastIndexOf(repository.GetPathSeparator()));
                    });

            return folderList;
        }
    }
}
