/*
 * Adds two operations to repository content management: loading credentials into a secret, and
 * finding the parent folder an entity inherits credentials from.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ILocalRepositoryContentManager : IRepositoryContentManager
	{
		Task<Secret> LoadCredentialsToSecret(Secret secret);

		Task<SecretFolder> GetParentCredentialsInheritedFrom(SecretRepositoryEntity entity);
	}
}
