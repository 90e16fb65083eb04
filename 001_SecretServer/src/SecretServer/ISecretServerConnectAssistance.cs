/*
 * Declares the user-assisted steps for a Secret Server repository: creating a connection with the
 * customer's help, updating the repository's connection and applying its settings, and handling a
 * network failure with a bool outcome.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.SecretServer
{
    public interface ISecretServerConnectAssistance
    {
        Task<IVaultConnection> CreateConnectionWithCustomerAssistance(SecretServerRepository secretServerRepository, IVaultConnection connection);
        Task<SecretServerRepository> UpdateSecretServerConnectionAndApplySettings(SecretServerRepository secretServerRepository);
        Task<bool> ProcessNetworkFailure(IVaultConnection secretServerConnection, SecretServerRepository secretServerRepository);
    }
}
