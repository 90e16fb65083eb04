/*
 * Contract that asynchronously checks the TLS setup of a URL and returns a TlsValidationResult.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Common.Interfaces.Security
{
    public interface ITlsValidatonManager
    {
        Task<TlsValidationResult> Validate(string url);
    }
}
