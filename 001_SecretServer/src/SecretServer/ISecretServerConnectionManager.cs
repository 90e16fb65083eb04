using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecretServer.Connections;

namespace Dratanor.ConnectionManager.SecretServer
{
    public interface ISecretServerConnectionManager
    {
        /// <summary>
        /// Gets existing Secretserver connection, single per SecretServerRespository
        /// This method will use same connection per repository. When you need to steal someone else connection make sure you clone other's connection or know what you are doing. Basically all other objects will have their connection attached to SecretSession.SecretServerConnection and should not be changed
        /// </summary>
        /// <param name="repository">Repository</param>
        /// <returns></returns>
        Task<IVaultConnection> GetSharedConnection(SecretServerRepository repository);

        /// <summary>
        /// Tries to get existing connection. This would return login or newly created connection.
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        IVaultConnection TryGetConnection(SecretServerRepository repository);

        /// <summary>
        /// Create connection. Does not allocate resources , just create poco object and default protocol implementation
        /// </summary>
        /// <param name="repository"></param>
        /// <returns>Returns SecretServerConnection initialized accordingly to Logon/OAuth2/Password authentication</returns>
        Task<IVaultConnection> CreateConnection(SecretServerRepository repository);

        /// <summary>
        /// Put SecretServerConnection to object container to properly initialize Http client as singleton etc.
        /// </summary>
        /// <returns></returns>
        Task PublishConnection(SecretServerRepository repository, IVaultConnection connection);

        /// <summary>
        /// Notify object manager that cached connection is not needed anymore, used by repositoryManager when repository is being deleted
        /// </summary>
        /// <param name="repository"></param>
        /// <returns></returns>
        Task UnpublishConnection(SecretServerRepository repository);
        /// <summary>
        /// Takes a bare URL string rather than a repository.
        /// </summary>
        Task<VaultType> GetVaultType(string url);
        /// <summary>
        /// connection is optional and defaults to null.
        /// </summary>
        Task<IVaultConnection> InteractiveConnect(SecretServerRepository repository, IVaultConnection connection = null);
    }
}
