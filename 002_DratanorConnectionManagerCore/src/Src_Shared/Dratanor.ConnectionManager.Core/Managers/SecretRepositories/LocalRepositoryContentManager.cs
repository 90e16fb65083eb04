/*
 * Base class for managers of local secret repositories. It holds the provider that creates
 * repository adapters and leaves the create, copy, move, edit, delete and import operations to
 * subclasses. The one shared operation, GetSecretsInFolder, asks the provider for the adapter of
 * the folder's repository and reads every secret in the folder page by page, sorted ascending by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
namespace Dratanor.ConnectionManager.Core.Managers
{
    internal abstract class LocalRepositoryContentManager : ILocalRepositoryContentManager
    {
        protected readonly ISecretRepositoriesProvider secretRepositoriesProvider;
        /// <summary>
        /// Number of entities requested per page by GetSecretsInFolder.
        /// </summary>
        protected const int chunkSize = 1000;

        protected LocalRepositoryContentManager(ISecretRepositoriesProvider secretRepositoriesProvider)
        {
            this.secretRepositoriesProvider = secretRepositoriesProvider;
        }

        public abstract Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
        public abstract Task<SecretFolder> CreateFolder(SecretFolder folder);
        public abstract Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder);
        public abstract Task<Secret> CreateSecret(Secret secret);
        public abstract Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);
        public abstract Task<Secret> DuplicateSecret(Secret secret);
        public abstract Task<SecretFolder> EditFolder(SecretFolder folder);
        public abstract Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items);
        public abstract Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity);
        public abstract Task ImportFile(SecretFolder target, ImportFileType type);
        public abstract Task<Secret> LoadCredentialsToSecret(Secret secret);
        public abstract Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);
    
        /// <summary>
        /// Gets the secrets in the specified folder.
        /// </summary>
        /// <param name="folder">The folder to get the secrets from.</param>
        /// <returns>The secrets in the specified folder.</returns>
        /// <exception cref="System.ArgumentNullException">folder</exception>
        public async Task<List<Secret>> GetSecretsInFolder(SecretFolder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            // The folder's own SecretRepositoryId selects the adapter, and ConfigureAwait(false)
            // lets the code after each await run without returning to the caller's context.
            var repositoryAdapter = await secretRepositoriesProvider.CreateRepositoryAdapter(folder.SecretRepositoryId).ConfigureAwait(false);
            var request = new GetEntitiesRequest
            {
                PageSize = chunkSize,
                Folder = folder,
                ReturnSecretsOnly = true,
                SortColumn = nameof(Secret.Name),
                SortDirection = System.ComponentModel.ListSortDirection.Ascending
            };

            var results = new List<Secret>();

            var previousResults = 0;
            do
            {
                // Each page starts where the gathered results end. Example: with 2500 secrets,
                // requests use offsets 0, 1000, 2000 and 2500; the last one returns no entities
                // and ends the loop, giving 2500 secrets in four calls.
                request.Offset = results.Count;
                var response = await repositoryAdapter.GetEntities(request).ConfigureAwait(false);
                // Only Secret instances are kept, although the request already asks for secrets
                // only.
                results.AddRange(response.Entities.OfType<Secret>());
                // The loop stops on the first empty page rather than on a short one, so one extra
                // request is made after the last page that has data.
                previousResults = response.Entities.Count;
            } while (previousResults > 0);

            return results;
        }
    }
}
