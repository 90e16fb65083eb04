/*
 * Manages the secret repositories kept in local storage and builds connected adapters for them.
 * Each method that uses the storage first checks that it is loaded, throwing
 * InvalidOperationException if not, and then forwards to it. Create, update and delete call Save
 * right after the change, so each change is written before the method returns.
 * CreateRepositoryAdapter looks up a repository through GetRepository, refuses locked ones, and
 * resolves an adapter from the DryIoc container keyed by the repository's type. It connects that
 * adapter before returning it.
 */
using DryIoc;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.LocalStorage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LocalStorageServices
{
    class SecretRepositoryProvider : ISecretRepositoriesProvider
    {
        private readonly ILocalStorage _localStorage;
        /// <summary>
        /// Only CreateRepositoryAdapter uses this, to choose an adapter registration by key.
        /// </summary>
        private readonly IResolverContext _resolverContext;

        public SecretRepositoryProvider(IResolverContext resolverContext, ILocalStorage localStorage)
        {
            this._localStorage = localStorage;
            this._resolverContext = resolverContext;
        }

        #region ISecretRepositoriesProvider

        public IEnumerable<SecretRepository> GetRepositories()
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _localStorage.GetRepositories();
        }

        public IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _localStorage.GetRepositories(secretRepositoryType);
        }

        public SecretRepository CreateRepository(SecretRepository repositoryToAdd)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            SecretRepository repository = _localStorage.AddRepository(repositoryToAdd);
            _localStorage.Save();

            return repository;
        }

        public SecretRepository UpdateRepository(SecretRepository repository)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            SecretRepository repositoryToReturn = _localStorage.UpdateRepository(repository);
            _localStorage.Save();

            return repositoryToReturn;
        }

        public SecretRepository GetRepository(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _localStorage.GetRepository(id);
        }

        public bool ContainsRepository(string id)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            return _localStorage.ContainsRepository(id);
        }

        public void DeleteRepository(SecretRepository repository)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            _localStorage.DeleteRepository(repository);
            _localStorage.Save();
        }

        /// <summary>
        /// This method is not async, so an unloaded storage makes it throw at once rather than
        /// return a faulted task.
        /// </summary>
        public Task<GetRepositoriesResult> GetRepositories(GetRepositoriesRequest request)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // The storage query runs synchronously on the calling thread, and Task.FromResult only
            // wraps its finished result.
            return Task.FromResult(_localStorage.GetRepositories(request));
        }

        public async Task<ISecretRepositoryAdapter> CreateRepositoryAdapter(string repositoryId)
        {
            // Going through GetRepository applies the same loaded-storage check before the
            // repository is used.
            SecretRepository repository = GetRepository(repositoryId);

            if (repository.IsLocked)
            {
                throw new InvalidOperationException("The repository is currently locked");
            }

            // The service key is the string form of the repository's Type. An adapter must be
            // registered under that exact key for each type this is called with.
            ISecretRepositoryAdapter repositoryAdapter = _resolverContext.Resolve<ISecretRepositoryAdapter>(repository.Type.ToString());

            // The adapter is returned only after Connect completes. If Connect throws, the
            // exception goes to the caller and no adapter is handed back. ConfigureAwait(false)
            // means the rest of the method does not need the captured synchronization context.
            await repositoryAdapter.Connect(repository).ConfigureAwait(false);

            return repositoryAdapter;
        }

        #endregion ISecretRepositoriesProvider

    }
}
