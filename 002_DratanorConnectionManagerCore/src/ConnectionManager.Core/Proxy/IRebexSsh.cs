/*
 * Declares an SSH client contract built on Rebex types. It covers connecting to a host and port,
 * logging in with a user name, password or private key, opening an outgoing tunnel, and raising
 * fingerprint-check and authentication-request events.
 */
namespace Dratanor.ConnectionManager.Core.Proxy
{
    using System;
    using System.Threading.Tasks;
    using Rebex.Net;

    public interface IRebexSsh
    {
        SshSettings Settings { get; }

        bool IsConnected { get; }

        /// <summary>
        /// Exposes the underlying Rebex Ssh object, so callers can use it directly instead of going
        /// through these members.
        /// </summary>
        Ssh Ssh { get; }

        void Authenticate(string userName);

        void Disconnect();

        void Dispose();

        Task LoginAsync(object state = null);

        Task ConnectAsync(string serverName, int serverPort);

        Task LoginAsync(string userName, string password);

        Task LoginAsync(string userName, string password, SshPrivateKey privateKey, object state = null);

        SshTunnel StartOutgoingTunnel(string localHostName, int localPort, string targetHostName, int targetPort);

        event EventHandler<SshFingerprintEventArgs> FingerprintCheck;

        event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest;
    }
}
