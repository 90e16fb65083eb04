/*
 * Collects shared secrets from the Secret Server repositories the repositories provider returns
 * and refreshes their shared secrets caches. With one repository, the caller's request goes to
 * that repository's adapter. With several, every shared secret from each unlocked repository is
 * fetched in parallel, merged, then filtered, ordered and paged in memory. Adapters are created
 * per call from repository ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using DryIoc;

namespace Dratanor.ConnectionManager.Core.Managers;

/// <summary>
/// Provides access to shared secrets across all repositories
/// </summary>
internal sealed class SharedSecretsProvider : ISharedSecretsProvider
{
    private readonly IResolverContext _container;
    private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="SharedSecretsProvider"/> class.
    /// </summary>
    /// <param name="container">Dependency injection container.</param>
    public SharedSecretsProvider(IResolverContext container, ISecretRepositoriesProvider secretRepositoriesProvider)
    {
        _container = container;
        _secretRepositoriesProvider = secretRepositoriesProvider;
    }

    public async Task<GetEntitiesResult> GetSharedSecrets(GetEntitiesRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // Only offset-based paging is handled, so scroll and folder requests throw instead of
        // being silently ignored.
        if (request.ScrollToEntity != null)
        {
            throw new ArgumentException("GetSharedSecrets doesn't support ScrollToEntity request.");
        }

        if (request.Folder != null)
        {
            throw new ArgumentException("GetSharedSecrets doesn't support Folder request.");
        }

        var repositories = _secretRepositoriesProvider
            .GetRepositories(SecretRepositoryType.SecretServer)
            .ToList();

        // With no repositories, or with every one locked, an empty result with a total of zero is
        // returned and no adapter is created.
        if (repositories.Count == 0 || !repositories.Any(x => !x.IsLocked))
        {
            return new GetEntitiesResult
            {
                Entities = [],
                TotalCount = 0
            };
        }

        // A lone repository is unlocked here, since the check above passed. The two flags are
        // written onto the caller's own request object, and filtering, ordering and paging are
        // left to the adapter.
        if (repositories.Count == 1)
        {
            // Search only 1 repository
            var repo = repositories[0];
            var adapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(repo.Id);

            request.ReturnSecretsOnly = true;
            request.ReturnOnlySharedSecrets = true;
            return await adapter.GetEntities(request).ConfigureAwait(false);
        }

        // Search multiple Secret Server repositories in parallel
        var tasks = repositories
            .Where(x => !x.IsLocked)
            .Select(GetSharedSecretsInternal);
        // Repositories are queried concurrently. If any adapter call throws, awaiting WhenAll
        // rethrows and no partial result is returned.
        var results = await Task.WhenAll(tasks);

        if (results == null || results.Length == 0)
        {
            return new GetEntitiesResult
            {
                Entities = []
            };
        }

        // Combine results
        IEnumerable<SecretRepositoryEntity>? combinedResults = null;

        foreach (var result in results)
        {
            // Concat chains the lists lazily, so nothing is copied until Filter's result is
            // materialised by ToList below.
            combinedResults = combinedResults == null
                ? result
                : combinedResults.Concat(result);
        }

        var filteredResults = combinedResults!.Filter(request).ToList();
        // TotalCount counts the filtered matches before paging. For example, 30 matches with
        // Offset 20 and PageSize 10 return 10 entities and a TotalCount of 30.
        var orderedSecrets = filteredResults.Order(request).Skip(request.Offset).Take(request.PageSize).ToList();

        return new GetEntitiesResult
        {
            Entities = orderedSecrets,
            TotalCount = filteredResults.Count
        };

        Task<List<SecretRepositoryEntity>> GetSharedSecretsInternal(SecretRepository repository)
        {
            return GetSharedSecretsInternal2(repository);
        }

        async Task<List<SecretRepositoryEntity>> GetSharedSecretsInternal2(SecretRepository repository)
        {
            var adapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(repository.Id);
            // Unlike the single-repository path, no request is passed, so the adapter returns all
            // its shared secrets and filtering happens in the caller.
            var entities = await adapter.GetSharedSecrets().ConfigureAwait(false);
            return entities.ToList();
        }
    }

    public async Task ClearCache()
    {
        // Locked repositories are skipped. The refreshes run concurrently, and ClearCache
        // completes only after every one has finished.
        var tasks = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer)
            .Where(x => !x.IsLocked)
            .Select(InternalRefreshCache);
        await Task.WhenAll(tasks).ConfigureAwait(false);

        async Task InternalRefreshCache(SecretRepository repository)
        {
            var adapter = await _secretRepositoriesProvider.CreateRepositoryAdapter(repository.Id);
            await adapter.RefreshSharedSecretsCache().ConfigureAwait(false);
        }
    }
}
