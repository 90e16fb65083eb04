/*
 * Opens an SSH connection to a proxy host and forwards a local loopback port through it to a
 * remote host and port. Create connects and checks the server key against the expected SHA1
 * fingerprint in OnFingerprintCheck. It then logs in, picks a free local port and starts the
 * outgoing tunnel. Callers read TunnelLocalHost and TunnelLocalPort after Create, and Dispose
 * closes the tunnel and the connection.
 */
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Wpf.Exceptions;
using MvvmCross;
using Microsoft.Extensions.Logging;
using Rebex.Net;
using Rebex.Security.Certificates;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    internal sealed class SshProxyTunnel: IDisposable
    {
        public const string TunnelDefaultLocalHost = "127.0.0.1";
        private readonly ILogger<SshProxyTunnel> log;
        private readonly ILocalization localization;
        /// <summary>
        /// Set by OnFingerprintCheck to the localized error text when the server key differs from
        /// the expected one; Create throws with it.
        /// </summary>
        private string fingerprintMismatch = null;
        private Ssh ssh;
        private SshTunnel proxyTunnel;

        public SshProxyTunnel()
        {
            var loggerFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            log = loggerFactory.CreateLogger<SshProxyTunnel>();
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        }
        public string SshProxyHost
        {
            get; set;
        }
        public int SshProxyPort
        {
            get; set;
        }
        public string SshProxyUserName
        {
            get; set;
        }
        public SecStr SshProxyPassword
        {
            get; set;
        }
        public string SshPublicKeyFingerPrint
        {
            get; set;
        }
        public string TunnelRemoteHost
        {
            get; set;
        }
        public int TunnelRemotePort 
        {
            get; set;
        }
        /// <summary>
        /// Assigned by Create; zero until then.
        /// </summary>
        public int TunnelLocalPort
        {
            get; set;
        }
        public string TunnelLocalHost
        {
            get => TunnelDefaultLocalHost;
        }

        /// <summary>
        /// The order matters: the fingerprint result is only known after ConnectAsync, so a
        /// mismatch throws before any login is attempted.
        /// </summary>
        public async Task Create()
        {
            ssh = new Ssh();
            ssh.FingerprintCheck += OnFingerprintCheck;

            await ssh.ConnectAsync(SshProxyHost, SshProxyPort);
            if (fingerprintMismatch != null)
            {
                throw new FingerprintMismatchException(fingerprintMismatch);
            }

            await ssh.LoginAsync(SshProxyUserName, new NetworkCredential(string.Empty, SshProxyPassword.GetPlainText()).Password);

            // The port is chosen just before the tunnel starts, from ports that are not in use at
            // that moment.
            TunnelLocalPort = GetAvailablePort();
            // Connections to TunnelLocalHost:TunnelLocalPort are carried through the SSH server to
            // TunnelRemoteHost:TunnelRemotePort.
            proxyTunnel = await ssh.StartOutgoingTunnelAsync(TunnelLocalHost, TunnelLocalPort,
                TunnelRemoteHost, TunnelRemotePort);
        }

        /// <summary>
        /// Compares the server key's SHA1 fingerprint text with SshPublicKeyFingerPrint, ignoring
        /// case.
        /// </summary>
        private void OnFingerprintCheck(object sender, SshFingerprintEventArgs e)
        {
            try
            {
                log.LogDebug("Validating the proxy key.");
                string remoteKeyFingerprint = e.Fingerprint.ToString(SignatureHashAlgorithm.SHA1);

                if(remoteKeyFingerprint.ToUpper() == SshPublicKeyFingerPrint.ToUpper())
                {
                    log.LogDebug("Proxy key is valid.");
                    e.Accept = true;
                }
                else
                {
                    string error = string.Format(localization.GetErrorMessageText("Fingerprint_Mismatch_Error"), SshProxyHost, SshPublicKeyFingerPrint, remoteKeyFingerprint);
                    log.LogDebug("The proxy key does not match. Expected: {0}, Actual: {1}", SshPublicKeyFingerPrint, remoteKeyFingerprint);
                    // The key is still accepted so the connection completes. The stored message
                    // then makes Create throw FingerprintMismatchException right after
                    // ConnectAsync.
                    e.Accept = true;
                    fingerprintMismatch = error;
                }
            }
            catch(Exception ex)
            {
                log.LogDebug("Error while validating the proxy key.");
                log.LogDebug(ex.ToString());
                // Any error during validation, such as a null expected fingerprint, rejects the
                // key.
                e.Accept = false;
            }
        }

        /// <summary>
        /// Returns the first port from 32000 upward that is not the local port of an active TCP
        /// connection, a TCP listener or a UDP listener. For example, with 32000 and 32001 in use
        /// it returns 32002.
        /// </summary>
        private int GetAvailablePort()
        {
            var startingPort = 32000;

            var properties = IPGlobalProperties.GetIPGlobalProperties();

            //Ignore active connections
            var tcpConnectionPorts = properties.GetActiveTcpConnections()
                .Where(n => n.LocalEndPoint.Port >= startingPort)
                .Select(n => n.LocalEndPoint.Port);

            //Ignore active tcp listners
            var tcpListenerPorts = properties.GetActiveTcpListeners()
                .Where(n => n.Port >= startingPort)
                .Select(n => n.Port);

            //Ignore active UDP listeners
            var udpListenerPorts = properties.GetActiveUdpListeners()
                .Where(n => n.Port >= startingPort)
                .Select(n => n.Port);

            var port = Enumerable.Range(startingPort, 65535)
                .Where(i => !tcpConnectionPorts.Contains(i))
                .Where(i => !tcpListenerPorts.Contains(i))
                .Where(i => !udpListenerPorts.Contains(i))
                .FirstOrDefault();

            return port;
        }

        /// <summary>
        /// Does nothing if Create never ran. Otherwise it closes the tunnel, disconnects if still
        /// connected and disposes the session, logging rather than throwing any error.
        /// </summary>
        public void Dispose()
        {
            if (ssh != null)
            {
                try
                {
                    if (proxyTunnel != null)
                    {
                        proxyTunnel.Close();
                    }
                    if (ssh.IsConnected)
                    {
                        ssh.Disconnect();
                    }
                    ssh.Dispose();
                }
                catch(Exception ex)
                {
                    log.LogError(ex.ToString());
                }
            }
        }
    }
}
