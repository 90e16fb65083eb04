/*
 * Wraps one Rebex Ssh client behind IRebexSsh, forwarding every property, event and method
 * straight to it and holding no state of its own. ConnectAsync and the user-name-and-password
 * LoginAsync pass null for Rebex's state argument, and Authenticate goes through the client's
 * Session rather than Ssh itself. The proxy enforces no call order, leaving Rebex to decide what
 * happens when members are called out of sequence. Dispose disposes the wrapped client, while the
 * Ssh property keeps returning that same instance afterwards.
 */
using System;
using System.Threading.Tasks;
using Rebex.Net;

namespace Dratanor.ConnectionManager.Core.Proxy
{
    /// <inheritdoc cref="IRebexSsh" />
    public class RebexSshProxy : IRebexSsh
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced, so subscribed events and all later
        /// calls act on the same client.
        /// </summary>
        private readonly Ssh _ssh;

        /// <summary>
        /// Initializes a new <see cref="RebexSshProxy"/>
        /// </summary>
        /// <param name="ssh">The <see cref="Ssh"/> instance to wrap</param>
        public RebexSshProxy(Ssh ssh)
        {
            _ssh = ssh;
        }

        /// <summary>
        /// Gets the instance of the <see cref="Ssh"/> class
        /// </summary>
        public Ssh Ssh => _ssh;

        /// <inheritdoc cref="Ssh.Settings"/>
        public SshSettings Settings => _ssh.Settings;

        /// <inheritdoc cref="Ssh.IsConnected"/>
        public bool IsConnected => _ssh.IsConnected;

        /// <inheritdoc cref="Ssh.FingerprintCheck"/>
        public event EventHandler<SshFingerprintEventArgs> FingerprintCheck
        {
            // Subscriptions go straight onto the wrapped client's event, so the proxy keeps no
            // handler list; removal works because the same delegate reaches Ssh on both sides.
            add => _ssh.FingerprintCheck += value;
            remove => _ssh.FingerprintCheck -= value;
        }

        /// <inheritdoc cref="Ssh.AuthenticationRequest"/>
        public event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest
        {
            // Same pass-through as FingerprintCheck: handlers stay attached to the wrapped client
            // until removed, here or on Ssh directly.
            add => _ssh.AuthenticationRequest += value;
            remove => _ssh.AuthenticationRequest -= value;
        }

        /// <inheritdoc cref="SshSession.Authenticate"/>
        public void Authenticate(string userName) => _ssh.Session.Authenticate(userName);

        /// <inheritdoc cref="Ssh.ConnectAsync(string,int,object?)"/>
        public Task ConnectAsync(string serverName, int serverPort) =>
            _ssh.ConnectAsync(serverName, serverPort: serverPort, state: null);

        /// <inheritdoc cref="Ssh.Disconnect"/>
        public void Disconnect() => _ssh.Disconnect();

        /// <inheritdoc cref="Ssh.Dispose"/>
        public void Dispose() => _ssh.Dispose();

        /// <inheritdoc cref="Ssh.LoginAsync(object?)"/>
        public Task LoginAsync(object? state = null) => _ssh.LoginAsync(state);

        /// <inheritdoc cref="Ssh.LoginAsync(string?,string?,object?)"/>
        public Task LoginAsync(string userName, string password) => _ssh.LoginAsync(userName, password, null);

        /// <inheritdoc cref="Ssh.LoginAsync(string?,string?,SshPrivateKey?,object?)"/>
        public Task LoginAsync(string? userName, string? password, SshPrivateKey? privateKey, object? state = null) =>
            _ssh.LoginAsync(userName, password, privateKey, null);

        /// <inheritdoc cref="Ssh.StartIncomingTunnel"/>
        public SshTunnel StartOutgoingTunnel(string localHostName, int localPort, string targetHostName,
            int targetPort) =>
            _ssh.StartOutgoingTunnel(localHostName, localPort, targetHostName, targetPort);
    }
}
