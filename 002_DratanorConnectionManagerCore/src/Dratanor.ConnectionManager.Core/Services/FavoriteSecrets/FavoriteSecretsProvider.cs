/*
 * Collects and changes favorite secrets across several secret repositories. Each call first asks
 * the repositories provider for the adapter that belongs to a repository id, then hands the actual
 * work to that adapter. Single and batch favoriting go to one repository's adapter. Listing
 * favorites fans out to every unlocked repository in parallel, merges the lists, then filters,
 * orders and pages them in memory. Clearing the cache fans out the same way.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using DryIoc;

namespace Dratanor.ConnectionManager.Core.Services.FavoriteSecrets
{
    internal sealed class FavoriteSecretsProvider : IFavoriteSecretsProvider
    {
        private readonly IResolverContext _resolverContext;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;

        public FavoriteSecretsProvider(IResolverContext resolverContext,
                                       ISecretRepositoriesProvider secretRepositoriesProvider)
        {
            _resolverContext = resolverContext;
            _secretRepositoriesProvider = secretRepositoriesProvider;
        }

        /// <summary>
        /// Resolves the adapter from the entity's own SecretRepositoryId and returns whatever
        /// entity that adapter's FavoriteEntity produces.
        /// </summary>
        public async Task<SecretRepositoryEntity> Favorite(SecretRepositoryEntity entity, bool isFavorite)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            var repositoryAdapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(entity.SecretRepositoryId)
                                                                     .ConfigureAwait(false);

            return await repositoryAdapter.FavoriteEntity(entity, isFavorite)
                                          .ConfigureAwait(false);
        }

        /// <summary>
        /// The whole batch goes to the adapter of the first entity's repository, so every entity
        /// passed must belong to that same repository. A null sequence, or a null first element,
        /// throws ArgumentNullException.
        /// </summary>
        public async Task<IEnumerable<SecretRepositoryEntity>> Favorite(IEnumerable<SecretRepositoryEntity> entities,
                                                                        bool isFavorite)
        {
            var firstEntity = entities?.First();

            if (firstEntity == null)
                throw new ArgumentNullException(nameof(firstEntity));

            var repositoryAdapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(entities.First().SecretRepositoryId)
                                                                     .ConfigureAwait(false);

            return await repositoryAdapter.FavoriteEntities(entities, isFavorite)
                                          .ConfigureAwait(false);
        }

        /// <summary>
        /// Favorites span all folders and are paged only by Offset, so a request with
        /// ScrollToEntity or Folder set is rejected before any repository is queried.
        /// </summary>
        public async Task<GetEntitiesResult> GetFavorites(GetEntitiesRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if(request.ScrollToEntity != null)
                throw new ArgumentException("request.ScrollToEntity should be null. Use GetEntitiesRequest.Offset instead");

            if (request.Folder != null)
                throw new ArgumentException("request.Folder should be null to request entities from all folders");

            // Locked repositories are skipped. The remaining ones are queried concurrently, and
            // the results array keeps the repository order.
            var results = await Task.WhenAll(_secretRepositoriesProvider.GetRepositories()
                                                              .Where(c => !c.IsLocked)
                                                              .Select(c =>  GetFavorites(c)));

            if (results == null || results.Length == 0)
                return new GetEntitiesResult { Entities = new List<SecretRepositoryEntity>() };

            IEnumerable<SecretRepositoryEntity> totalResult = null;

            // Joins the per-repository lists lazily with Concat; nothing is copied until the
            // filter below enumerates it.
            foreach(var result in results)
            {
                if (totalResult == null)
                    totalResult = result;
                else
                    totalResult = totalResult.Concat(result);
            }

            // The filtered list is built once so that TotalCount and the page come from the same
            // data. For example, with 45 filtered items, Offset 20 and PageSize 10, items 21 to 30
            // after ordering are returned with TotalCount 45.
            var filteredResults = totalResult.Filter(request)
                                             .ToList();

            var entities = filteredResults.Order(request)
                                          .Skip(request.Offset)
                                          .Take(request.PageSize)
                                          .ToList();

            return new GetEntitiesResult
                   {
                       TotalCount = filteredResults.Count,
                       Entities = entities
                   };
        }

        /// <summary>
        /// Refreshes the favorites cache of each unlocked repository concurrently. The task
        /// finishes after all refreshes end, and a failure in any of them surfaces through
        /// Task.WhenAll.
        /// </summary>
        public async Task ClearCache() =>
            await Task.WhenAll(_secretRepositoriesProvider.GetRepositories()
                                                          .Where(c => !c.IsLocked)
                                                          .Select(c => RefreshFavoritesCache(c)))
                      .ConfigureAwait(false);

        /// <summary>
        /// Per-repository step of GetFavorites: materializes that adapter's favorites into a list
        /// so the merge works on fixed data.
        /// </summary>
        private async Task<List<SecretRepositoryEntity>> GetFavorites(SecretRepository secretRepository)
        {
            var repositoryAdapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(secretRepository.Id);

            var result = await repositoryAdapter.GetFavorites()
                                                .ConfigureAwait(false);

            return result.ToList();
        }

        private async Task RefreshFavoritesCache(SecretRepository secretRepository)
        {
            var repositoryAdapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(secretRepository.Id);

            await repositoryAdapter.RefreshFavoritesCache()
                                   .ConfigureAwait(false);
        }
    }
}
