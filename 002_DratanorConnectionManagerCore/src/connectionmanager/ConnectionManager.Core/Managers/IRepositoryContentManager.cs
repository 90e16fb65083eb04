/*
 * Provides asynchronous content operations for a secret repository. Secrets are created either in
 * a repository's destination folder or from an existing secret, and can be duplicated. Items can
 * be deleted, edited, moved or copied into a folder; moving and copying return the resulting
 * entities. Folders are created and edited, a file of a given ImportFileType is imported into a
 * target folder, and a folder's secrets can be listed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface IRepositoryContentManager
	{
		Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder);

		Task<Secret> CreateSecret(Secret secret);

		Task<Secret> DuplicateSecret(Secret secret);

		Task DeleteItems(IEnumerable<SecretRepositoryEntity> items);

		Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items);

		Task<IEnumerable<SecretRepositoryEntity>> MoveItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);

		Task<IEnumerable<SecretRepositoryEntity>> CopyItems(SecretFolder destinationFolder, IEnumerable<SecretRepositoryEntity> items);

		Task<SecretFolder> CreateFolder(SecretFolder folder);

		Task<SecretFolder> EditFolder(SecretFolder folder);

		Task ImportFile(SecretFolder target, Common.Constants.ImportFileType type);

		Task <List<Secret>> GetSecretsInFolder(SecretFolder folder);
	}
}
