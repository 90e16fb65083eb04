/*
 * Contract for managing configured secret repositories: listing all, by type or as a
 * request-driven result, and creating, fetching, checking, updating and deleting one by id or
 * object.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Interfaces.Repository
{
    using Dratanor.ConnectionManager.Common.Models;

    public interface ISecretRepositoriesProvider
    {
        IEnumerable<SecretRepository> GetRepositories();
        IEnumerable<SecretRepository> GetRepositories(SecretRepositoryType secretRepositoryType);
        Task<GetRepositoriesResult> GetRepositories(GetRepositoriesRequest request);
        SecretRepository CreateRepository(SecretRepository repositoryToAdd);
        SecretRepository GetRepository(string repositoryId);
        bool ContainsRepository(string id);
        SecretRepository UpdateRepository(SecretRepository repository);
        void DeleteRepository(SecretRepository repository);
        /// <summary>
        /// Builds an adapter for the repository with this id; the adapter carries the folder and
        /// secret operations.
        /// </summary>
        Task<ISecretRepositoryAdapter> CreateRepositoryAdapter(string repositoryId);
    }
}
