/*
 * Logs an SSH session in through an IRebexSsh wrapper, choosing the authentication path from the
 * comma-separated PreferredAuthentications setting and the methods the server reports. SshLogin
 * stores the secret, the wrapper and the handler in fields that the private sign-in helpers, the
 * fingerprint handler and Dispose read afterwards, so it must run before any of them. The server
 * host key is checked once against stored fingerprints and new keys are accepted only after a
 * dialog confirms them. After a successful login any configured outgoing tunnels are started, and
 * Dispose cancels the shared token and disconnects.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Proxy;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using Rebex.Net;
using Rebex.Security.Certificates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public class SshLoginManager : ISshLoginManager, IDisposable
    {
        private const int DEFAULT_SSH_PORT = 22;
        /// <summary>
        /// Resolved port used for every connect; set by SshLogin, falling back to 22 when Port is
        /// not a positive-or-negative non-zero integer.
        /// </summary>
        private int defaultPort;
        private Common.Models.SshSecret sshSecret;
        private IRebexSsh rebexSsh;

        private readonly IPublicKeyFingerprintStorageManager publicKeyFingerprintStorageManager;
        private readonly IMvxNavigationService navigationService;
        private readonly IAppSettings appSettings;
        private List<Rebex.Net.SshTunnel> activeSshTunnels;
        private readonly ILogger<SshLoginManager> logger;
        private EventHandler<SshAuthenticationRequestEventArgs> sshAuthenticationRequestHandler;
        private bool notResetPublicKeyFingerprints = true;
        /// <summary>
        /// One token shared by every WaitOrCancel call in this class; Dispose cancels it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public async Task<Ssh> SshLogin(SshSecret secret, EventHandler<SshAuthenticationRequestEventArgs> authenticationRequestHandler, IRebexSsh ssh)
        {
            // TryParse leaves 0 on failure, so Port "2222" gives 2222 while "", "abc" and "0" all
            // end up as 22.
            int.TryParse(secret.Port, out defaultPort);
            if (defaultPort == 0)
                defaultPort = DEFAULT_SSH_PORT;

            // Stored so the same delegate instance can be added and removed from
            // AuthenticationRequest later.
            sshAuthenticationRequestHandler = authenticationRequestHandler.Invoke;

            sshSecret = secret;
            rebexSsh = ssh;

            // Subscribed before any connect so the host key is checked on the first handshake.
            ssh.FingerprintCheck += FingerprintCheckEventHandler;

            if (string.IsNullOrEmpty(appSettings.PreferredAuthentications))
            {
                await TaskExtensions.WaitOrCancel(SignInAsync(defaultPort, SshAuthenticationMethod.Any), cancellationTokenSource.Token);
            }
            else
            {
                // Entries are compared exactly as split, so "password,publickey" tries password
                // first if the server lists it; an entry with surrounding spaces matches nothing.
                string[] preferredAuthsSplitted = appSettings.PreferredAuthentications.Split(',');
                List<string> supportedAuthenticationMethods =
                    await TaskExtensions.WaitOrCancel(GetSupportedAuthenticationMethods(), cancellationTokenSource.Token);
                bool foundPreferred = false;
                // Scans the preference list in order and signs in with the first entry the server
                // supports and the switch knows; a supported name outside these three cases is
                // skipped.
                for (int i = 0; i < preferredAuthsSplitted.Length; i++)
                    if (supportedAuthenticationMethods.Contains(preferredAuthsSplitted[i]))
                    {
                        switch (preferredAuthsSplitted[i])
                        {
                            case "keyboard-interactive":
                                foundPreferred = true;
                                await TaskExtensions.WaitOrCancel(SignInKeyboardInteractiveAsync(defaultPort), cancellationTokenSource.Token);
                                break;
                            case "password":
                                foundPreferred = true;
                                await TaskExtensions.WaitOrCancel(SignInAsync(defaultPort, SshAuthenticationMethod.Password), cancellationTokenSource.Token);
                                break;
                            case "publickey":
                                foundPreferred = true;
                                // The "publickey" preference signs in with Any; SignInAsync itself
                                // decides between key and password by whether a private key is
                                // configured.
                                await TaskExtensions.WaitOrCancel(SignInAsync(defaultPort, SshAuthenticationMethod.Any), cancellationTokenSource.Token);
                                break;
                        }

                        if (foundPreferred)
                            break;
                    }

                // Reached when the setting is non-empty but none of its entries matched, falling
                // back to the same path as an empty setting.
                if (!foundPreferred)
                    await TaskExtensions.WaitOrCancel(TaskExtensions.WaitOrCancel(SignInAsync(defaultPort, SshAuthenticationMethod.Any), cancellationTokenSource.Token), cancellationTokenSource.Token);
            }

            return ssh.Ssh;
        }

        public SshLoginManager(IPublicKeyFingerprintStorageManager publicKeyFingerprintStorageManager, IMvxNavigationService navigationService, ILoggerFactory logProvider, IAppSettings appSettings)
        {
            logger = logProvider.CreateLogger<SshLoginManager>();
            this.publicKeyFingerprintStorageManager = publicKeyFingerprintStorageManager;
            this.navigationService = navigationService;
            this.appSettings = appSettings;
        }

        /// <summary>
        /// Accepts the host key silently when its stored fingerprint matches, otherwise asks the
        /// user and stores it only on confirmation.
        /// </summary>
        private void FingerprintCheckEventHandler(object sender, SshFingerprintEventArgs args)
        {
            try
            {
                // Keyed by the raw Port string, not the resolved port, so an empty Port gives
                // "NAME:" rather than "NAME:22".
                string publicKeyFingerprintSecretName =
                    $"{sshSecret.ComputerName}:{sshSecret.Port}".ToUpper();

                // For example an RSA 2048-bit key yields "SSH-RSA-2048-<SHA256 fingerprint>" after
                // upper-casing; the stored value is upper-cased too, so the comparison ignores
                // case.
                string fingerprint = $"{args.ServerKey.KeyAlgorithmId}-{args.ServerKey.KeySize}-{args.Fingerprint.ToString(SignatureHashAlgorithm.SHA256)}".ToUpper();
                string existingPublicKeyFingerprint =
                    publicKeyFingerprintStorageManager.Get(publicKeyFingerprintSecretName);

                if (!string.IsNullOrEmpty(existingPublicKeyFingerprint) &&
                    existingPublicKeyFingerprint.ToUpper() == fingerprint)
                {
                    args.Accept = true;
                    return;
                }

                var request = new ConfirmationRequest("Unknown Public Key Accept Prompt: ", sshSecret.ComputerName)
                {
                    AnotherArgument = fingerprint
                };
                // Blocks synchronously on the dialog because the event handler cannot be awaited;
                // the response is converted to bool to decide acceptance.
                bool confirmation = (bool)navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request).GetAwaiter().GetResult();
                if (confirmation)
                {
                    publicKeyFingerprintStorageManager.Set(publicKeyFingerprintSecretName, fingerprint);
                    args.Accept = true;
                }
                else
                {
                    args.Accept = false;
                    notResetPublicKeyFingerprints = false;
                }
            }
            catch (Exception ex)
            {
                logger.LogDebug("FingerprintCheckEventHandler: {0}", ex.ToString());
                // Any failure, including storage or dialog errors, rejects the key.
                args.Accept = false;
            }
            finally
            {
                // Unsubscribes itself so later handshakes on this wrapper no longer run the check.
                rebexSsh.FingerprintCheck -= FingerprintCheckEventHandler;
            }
        }

        /// <summary>
        /// Password or key login for the methods given; connects first when needed and starts
        /// tunnels only after login succeeds.
        /// </summary>
        private async Task SignInAsync(int port, SshAuthenticationMethod authenticationMethod)
        {
            try
            {
                rebexSsh.Settings.SshParameters.AuthenticationMethods = authenticationMethod;
                if (!rebexSsh.IsConnected)
                {
                    await TaskExtensions.WaitOrCancel(rebexSsh.ConnectAsync(sshSecret.ComputerName, port), cancellationTokenSource.Token);
                }

                // A key file or key buffer routes to key login; otherwise the password is sent, or
                // null when no password is set.
                if (!string.IsNullOrWhiteSpace(sshSecret.PrivateKeyFile) || sshSecret.PrivateKeyBuffer != null)
                {
                    await TaskExtensions.WaitOrCancel(onSignInPublicKeyAsync(), cancellationTokenSource.Token);
                }
                else
                {
                    await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(sshSecret.UserName, sshSecret.Password?.GetPlainText()), cancellationTokenSource.Token);
                }

                if (sshSecret.Tunnels != null)
                {
                    // ToList runs the tunnels immediately; a non-numeric port makes int.Parse
                    // throw, which is logged below and rethrown to SshLogin.
                    activeSshTunnels = sshSecret.Tunnels.Select(t => onStartOutgoingTunnel(t)).ToList();
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "Logging in");
                throw;
            }
        }

        /// <summary>
        /// Runs the keyboard-interactive exchange, forwarding each server prompt to the caller's
        /// handler.
        /// </summary>
        private async Task SignInKeyboardInteractiveAsync(int port)
        {
            rebexSsh.Settings.SshParameters.AuthenticationMethods = SshAuthenticationMethod.Keyboard;
            if (!rebexSsh.IsConnected)
                await TaskExtensions.WaitOrCancel(rebexSsh.ConnectAsync(sshSecret.ComputerName, port), cancellationTokenSource.Token);

            // Makes AuthenticationRequest fire on the calling thread for the duration of the
            // login; both settings are restored after it.
            rebexSsh.Settings.RaiseEventsFromCurrentThread = true;
            rebexSsh.AuthenticationRequest += sshAuthenticationRequestHandler;

            // With both username and password present they are offered directly; otherwise
            // LoginAsync(null) leaves every answer to the prompt handler.
            if (!string.IsNullOrWhiteSpace(sshSecret.UserName) && !string.IsNullOrWhiteSpace(sshSecret.Password?.GetPlainText()))
            {
                await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(sshSecret.UserName, sshSecret.Password?.GetPlainText()), cancellationTokenSource.Token);
            }
            else
            {
                await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(null), cancellationTokenSource.Token);
            }

            rebexSsh.AuthenticationRequest -= sshAuthenticationRequestHandler;
            rebexSsh.Settings.RaiseEventsFromCurrentThread = false;
        }

        /// <summary>
        /// Loads the private key from the file path, or from the buffer when no path is set; the
        /// file wins when both exist.
        /// </summary>
        private async Task onSignInPublicKeyAsync()
        {
            SshPrivateKey userKey = null;

            if (!string.IsNullOrWhiteSpace(sshSecret.PrivateKeyFile))
            {
                try
                {
                    userKey =
                        new SshPrivateKey(sshSecret.PrivateKeyFile,
                            sshSecret.Passphrase?.GetPlainText());
                }
                catch (Exception e)
                {
                    logger.LogDebug("Error loading PrivateKeyFile: {0}", e);
                    // A key that fails to load, for example a wrong passphrase, drops to the
                    // password login below rather than failing.
                    userKey = null;
                }
            }
            else if (sshSecret.PrivateKeyBuffer != null)
            {
                try
                {
                    userKey =
                        new SshPrivateKey(sshSecret.PrivateKeyBuffer, sshSecret.Passphrase?.GetPlainText());
                }
                catch (Exception e)
                {
                    logger.LogDebug("Error loading PrivateKeyBuffer: {0}", e);
                    userKey = null;
                }
            }

            if (userKey != null)
            {
                try
                {
                    await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(sshSecret.UserName, sshSecret.Password?.GetPlainText(), userKey), cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    logger.LogDebug("Error loading with Identity: {0}", e);
                    // If the server rejects the key login, the same user and password are tried
                    // once without the key.
                    await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(sshSecret.UserName, sshSecret.Password?.GetPlainText()), cancellationTokenSource.Token);
                }
            }
            else
            {
                await TaskExtensions.WaitOrCancel(rebexSsh.LoginAsync(sshSecret.UserName, sshSecret.Password?.GetPlainText()), cancellationTokenSource.Token);
            }
        }

        private Rebex.Net.SshTunnel onStartOutgoingTunnel(Common.Models.SshTunnel t)
        {
            // An empty string is passed as the local bind address; LocalPort and DestinationPort
            // must parse as integers.
            return rebexSsh.StartOutgoingTunnel(
                "", int.Parse(t.LocalPort), t.DestinationServer, int.Parse(t.DestinationPort));
        }

        /// <summary>
        /// Connects if needed and asks the server which authentication methods it offers for the
        /// method-name matching in SshLogin.
        /// </summary>
        private async Task<List<String>> GetSupportedAuthenticationMethods()
        {
            try
            {
                // A failed connect is swallowed here, so the query below runs regardless of
                // whether the connection succeeded.
                if (!rebexSsh.IsConnected)
                    await TaskExtensions.WaitOrCancel(rebexSsh.ConnectAsync(sshSecret.ComputerName, defaultPort), cancellationTokenSource.Token);
            }
            catch (Exception)
            {
            }

            List<string> result = rebexSsh.Ssh.GetSupportedAuthenticationMethods();
            return result;
        }

        public void Dispose()
        {
            // Does nothing unless SshLogin has run; otherwise cancels pending waits, detaches the
            // prompt handler and disconnects.
            if (rebexSsh != null)
            {
                cancellationTokenSource.Cancel();
                rebexSsh.AuthenticationRequest -= sshAuthenticationRequestHandler;
                rebexSsh.Disconnect();
            }
        }
    }
}
