/*
 * Extends the public connection contract with the server client and a lifecycle state, both
 * visible only inside this assembly.
 */
using Dratanor.ConnectionManager.SecretServer.Clients;

namespace Dratanor.ConnectionManager.SecretServer.Connections
{
    internal interface ISecretServerConnectionInternal : IVaultConnection
    {
        ISecretServerClient SecretServerClient { get; }
        ConnectionStateEnum State { get; }
    }

    internal enum ConnectionStateEnum
    {
        Disconnected,
        Connected,
        Сonnecting,
        Disposed
    }
}
