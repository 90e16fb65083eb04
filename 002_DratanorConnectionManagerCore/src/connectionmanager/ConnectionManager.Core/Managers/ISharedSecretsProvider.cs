/*
 * Asynchronously fetches shared secrets for a GetEntitiesRequest and clears its cache.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
	public interface ISharedSecretsProvider
	{
		Task<GetEntitiesResult> GetSharedSecrets(GetEntitiesRequest request);
		Task ClearCache();
	}
}
