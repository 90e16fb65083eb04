/*
 * Keeps one connected repository cache per repository id, creating it on first request and closing
 * it when messenger notifications report that a repository was disconnected, locked or deleted, or
 * that local storage was unloaded. GetCache looks the id up without locking, then builds a missing
 * cache behind a single-slot semaphore so concurrent callers get one instance. Every removal goes
 * through DestroyCache, which takes the entry out before closing it, so the next GetCache builds a
 * fresh one.
 */
using Dratanor.ConnectionManager.Common.Messages;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Messages;
using DryIoc;
using MvvmCross.Plugin.Messenger;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer
{
    internal class SecretServerRepositoryCacheManager : ISecretServerRepositoryCacheManager
    {
        private readonly IResolverContext lifeTimeScope;
        /// <summary>
        /// The tokens are kept in fields because the messenger holds a subscription only while its
        /// token is still referenced.
        /// </summary>
        private readonly MvxSubscriptionToken repositoryDisconnectedMessage;
        private readonly MvxSubscriptionToken repositoryLockedMessage;
        private readonly MvxSubscriptionToken repositoryDeletedMessage;
        private readonly MvxSubscriptionToken localStorageUnloadedMessageMessageToken;

        private readonly ConcurrentDictionary<string, ISecretServerRepositoryCache> repositoryCache = new ConcurrentDictionary<string, ISecretServerRepositoryCache>();
        /// <summary>
        /// One semaphore covers all ids, so creating caches for two different repositories also
        /// runs one at a time.
        /// </summary>
        private readonly SemaphoreSlim syncRefreshRepositoryCache = new SemaphoreSlim(1, 1);

#pragma warning disable CS8618
        public SecretServerRepositoryCacheManager(IResolverContext lifeTimeScope, IMvxMessenger messenger)
        {
            this.lifeTimeScope = lifeTimeScope;
            repositoryDisconnectedMessage = messenger.Subscribe<RepositoryDisconnectedMessage>(RepositoryDisconnectedAction);
            repositoryLockedMessage = messenger.Subscribe<RepositoryLockedMessage>(RepositoryLockedAction);
            repositoryDeletedMessage = messenger.Subscribe<RepositoryDeletedMessage>(RepositoryDeletedAction);
            localStorageUnloadedMessageMessageToken = messenger.SubscribeOnMainThread<LocalStorageUnloadedMessage>(LocalStorageUnloadedAction);
        }
#pragma warning restore CS8618

        private async void RepositoryLockedAction(RepositoryLockedMessage message)
        {
            await DestroyCache(message.RepositoryId);
        }

        private async void RepositoryDeletedAction(RepositoryDeletedMessage message)
        {
            await DestroyCache(message.RepositoryId);
        }

        private async void LocalStorageUnloadedAction(LocalStorageUnloadedMessage obj)
        {
            // The keys are copied to an array first, so entries removed by DestroyCache do not
            // disturb the loop; caches close one after another.
            var items = repositoryCache.Keys.ToArray();
            foreach (var item in items)
            {
                await DestroyCache(item).ConfigureAwait(false);
            }
        }

        private async void RepositoryDisconnectedAction(RepositoryDisconnectedMessage message)
        {
            await DestroyCache(message.RepositoryId);
        }

        public async Task<ISecretServerRepositoryCache> GetCache(SecretRepository repository)
        {
            if (!repositoryCache.TryGetValue(repository.Id, out var cache))
            {
                // The semaphore is taken only on a miss, so lookups of an existing cache never
                // wait.
                await syncRefreshRepositoryCache.WaitAsync().ConfigureAwait(false);

                try
                {
                    //this catch the scenario where the cache is added while waiting
                    if (!repositoryCache.TryGetValue(repository.Id, out cache))
                    {
                        cache = await CreateRepositoryCache(repository);
                        // The entry is stored only after Connect completes; if Connect throws,
                        // nothing is stored and finally still releases the semaphore.
                        repositoryCache[repository.Id] = cache;
                    }
                }
                finally
                {
                    syncRefreshRepositoryCache.Release();
                }
            }

            return cache;
        }

        private async Task<ISecretServerRepositoryCache> CreateRepositoryCache(SecretRepository repository)
        {
            var tRepositoryCache = lifeTimeScope.Resolve<ISecretServerRepositoryCache>();
            await tRepositoryCache.Connect(repository).ConfigureAwait(false);
            return tRepositoryCache;
        }

        public Task ResetCache(SecretRepository repository)
        {
            return DestroyCache(repository.Id);
        }

        private async Task DestroyCache(string repositoryId)
        {
            // TryRemove lets only one caller close a given cache; an unknown id or a second call
            // for the same id does nothing.
            if (repositoryCache.TryRemove(repositoryId, out var cache))
            {
                await cache.Close();
            }
        }
    }
}
