/*
 * Asynchronously answers whether the domain of a given URL is allowed.
 */
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.ExternalLauncher
{
    public interface IDomainValidationManager
    {
        Task<bool> CheckIsDomainAllowed(string url);
    }
}
