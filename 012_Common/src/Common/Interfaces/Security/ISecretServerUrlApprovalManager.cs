/*
 * Contract with Load, Unload and an async yes-or-no approval check for a URL.
 */
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Common.Interfaces.Security
{
    public interface ISecretServerUrlApprovalManager
    {
        void Load();

        void Unload();

        Task<bool> ProcessSecretServerUrlApproval(string url);
    }
}
