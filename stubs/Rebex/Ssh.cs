// Stand-in for Rebex.Net.Ssh (Rebex SSH, paid licence): connect, log in, host key check and tunnels over SSH.NET.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rebex.Security.Certificates;
using Renci.SshNet;

namespace Rebex.Net
{
    [Flags]
    public enum SshAuthenticationMethod
    {
        None = 0,
        Password = 1,
        PublicKey = 2,
        Keyboard = 4,
        Any = Password | PublicKey | Keyboard,
    }

    public class SshParameters
    {
        public SshAuthenticationMethod AuthenticationMethods { get; set; } = SshAuthenticationMethod.Any;
    }

    public class SshSettings
    {
        public SshParameters SshParameters { get; } = new SshParameters();

        public bool RaiseEventsFromCurrentThread { get; set; }
    }

    public class SshPublicKey
    {
        internal SshPublicKey(string keyAlgorithmId, int keySize)
        {
            KeyAlgorithmId = keyAlgorithmId;
            KeySize = keySize;
        }

        public string KeyAlgorithmId { get; }

        public int KeySize { get; }
    }

    public class SshFingerprint
    {
        private readonly byte[] _hostKey;

        internal SshFingerprint(byte[] hostKey) => _hostKey = hostKey;

        public string ToString(SignatureHashAlgorithm algorithm)
        {
            byte[] hash = algorithm switch
            {
                SignatureHashAlgorithm.MD5 => System.Security.Cryptography.MD5.HashData(_hostKey),
                SignatureHashAlgorithm.SHA1 => System.Security.Cryptography.SHA1.HashData(_hostKey),
                _ => System.Security.Cryptography.SHA256.HashData(_hostKey),
            };
            return Convert.ToBase64String(hash).TrimEnd('=');
        }

        public override string ToString() => ToString(SignatureHashAlgorithm.SHA256);
    }

    public class SshFingerprintEventArgs : EventArgs
    {
        internal SshFingerprintEventArgs(SshPublicKey serverKey, SshFingerprint fingerprint)
        {
            ServerKey = serverKey;
            Fingerprint = fingerprint;
        }

        public SshPublicKey ServerKey { get; }

        public SshFingerprint Fingerprint { get; }

        public bool Accept { get; set; }
    }

    public class SshAuthenticationRequestItem
    {
        internal SshAuthenticationRequestItem(string prompt, bool isSecret)
        {
            Prompt = prompt;
            IsSecret = isSecret;
        }

        public string Prompt { get; }

        public bool IsSecret { get; }

        public string Response { get; set; }
    }

    public class SshAuthenticationRequestEventArgs : EventArgs
    {
        internal SshAuthenticationRequestEventArgs(string name, string instructions, IList<SshAuthenticationRequestItem> items)
        {
            Name = name;
            Instructions = instructions;
            Items = items;
        }

        public string Name { get; }

        public string Instructions { get; }

        public IList<SshAuthenticationRequestItem> Items { get; }
    }

    /// <summary>A private key read from an OpenSSH/PuTTY/PEM file or buffer (checked with the passphrase on load).</summary>
    public class SshPrivateKey
    {
        internal PrivateKeyFile KeyFile { get; }

        public SshPrivateKey(string path, string password)
        {
            KeyFile = new PrivateKeyFile(path, password);
        }

        public SshPrivateKey(byte[] data, string password)
        {
            KeyFile = new PrivateKeyFile(new MemoryStream(data), password);
        }
    }

    public class SshSession
    {
        private readonly Ssh _ssh;

        internal SshSession(Ssh ssh) => _ssh = ssh;

        public void Authenticate(string userName) => _ssh.LoginAsync(userName, null, null, null).GetAwaiter().GetResult();
    }

    /// <summary>A forwarded port of an SSH connection: a local port whose connections go on to the target through the server.</summary>
    public class SshTunnel : IDisposable
    {
        private readonly ForwardedPortLocal _port;

        internal SshTunnel(ForwardedPortLocal port) => _port = port;

        public int LocalPort => (int)_port.BoundPort;

        public void Close()
        {
            if (_port.IsStarted)
            {
                _port.Stop();
            }
        }

        public void Dispose() => Close();
    }

    public class Ssh : IDisposable
    {
        private SshClient _client;
        private string _serverName;
        private int _serverPort;
        private NoneAuthenticationMethod _noneMethod;
        private bool _hostKeyAccepted;

        public Ssh()
        {
            Session = new SshSession(this);
        }

        public SshSettings Settings { get; } = new SshSettings();

        public SshSession Session { get; }

        /// <summary>Timeout of the connection, in milliseconds (0: SSH.NET's default).</summary>
        public int Timeout { get; set; }

        public bool IsConnected => _serverName != null && (_client == null || _client.IsConnected);

        public event EventHandler<SshFingerprintEventArgs> FingerprintCheck;

        public event EventHandler<SshAuthenticationRequestEventArgs> AuthenticationRequest;

        /// <summary>Sets the server to reach; the SSH connection (host key check included) opens at login, as SSH.NET connects and authenticates in one step.</summary>
        public Task ConnectAsync(string serverName, int serverPort = 22, object state = null)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentException("Server name is empty.", nameof(serverName));
            }

            _serverName = serverName;
            _serverPort = serverPort;
            return Task.CompletedTask;
        }

        public Task LoginAsync(object state = null) => LoginAsync(null, null, null, state);

        public Task LoginAsync(string userName, string password, object state = null) => LoginAsync(userName, password, null, state);

        public async Task LoginAsync(string userName, string password, SshPrivateKey privateKey, object state = null)
        {
            if (_serverName == null)
            {
                throw new InvalidOperationException("Not connected.");
            }

            userName ??= RequestUserName();
            var allowed = Settings.SshParameters.AuthenticationMethods;
            var methods = new List<AuthenticationMethod>();
            _noneMethod = new NoneAuthenticationMethod(userName);
            methods.Add(_noneMethod);
            if (privateKey != null && allowed.HasFlag(SshAuthenticationMethod.PublicKey))
            {
                methods.Add(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));
            }
            if (password != null && allowed.HasFlag(SshAuthenticationMethod.Password))
            {
                methods.Add(new PasswordAuthenticationMethod(userName, password));
            }
            if (allowed.HasFlag(SshAuthenticationMethod.Keyboard))
            {
                var keyboard = new KeyboardInteractiveAuthenticationMethod(userName);
                keyboard.AuthenticationPrompt += (s, e) => OnAuthenticationPrompt(e, password);
                methods.Add(keyboard);
            }

            var connectionInfo = new ConnectionInfo(_serverName, _serverPort, userName, methods.ToArray());
            if (Timeout > 0)
            {
                connectionInfo.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }
            var client = new SshClient(connectionInfo);
            _hostKeyAccepted = false;
            client.HostKeyReceived += (s, e) =>
            {
                var args = new SshFingerprintEventArgs(new SshPublicKey(e.HostKeyName, e.KeyLength), new SshFingerprint(e.HostKey));
                var handler = FingerprintCheck;
                if (handler == null)
                {
                    args.Accept = true;
                }
                else
                {
                    handler(this, args);
                }
                e.CanTrust = _hostKeyAccepted = args.Accept;
            };
            _client = client;
            await client.ConnectAsync(CancellationToken.None).ConfigureAwait(false);
        }

        private string RequestUserName()
        {
            var item = new SshAuthenticationRequestItem("login as: ", false);
            AuthenticationRequest?.Invoke(this, new SshAuthenticationRequestEventArgs(null, null, new List<SshAuthenticationRequestItem> { item }));
            return item.Response ?? string.Empty;
        }

        private void OnAuthenticationPrompt(Renci.SshNet.Common.AuthenticationPromptEventArgs e, string password)
        {
            var prompts = e.Prompts.ToList();
            var items = prompts.Select(p => new SshAuthenticationRequestItem(p.Request, !p.IsEchoed)).ToList();
            if (AuthenticationRequest != null)
            {
                AuthenticationRequest(this, new SshAuthenticationRequestEventArgs(e.Username, e.Instruction, items));
            }
            else if (password != null)
            {
                items.Where(i => i.IsSecret).ToList().ForEach(i => i.Response = password);
            }
            for (int i = 0; i < prompts.Count; i++)
            {
                prompts[i].Response = items[i].Response ?? string.Empty;
            }
        }

        /// <summary>The authentication methods the server offered (read from its answer to the "none" method, of the login or of a probe before it); a connection whose host key was refused has none.</summary>
        public List<string> GetSupportedAuthenticationMethods()
        {
            if (_noneMethod == null && _serverName != null)
            {
                // not logged in yet: a connection offering only the "none" method checks the host key and reads the server's answer
                var allowed = Settings.SshParameters.AuthenticationMethods;
                Settings.SshParameters.AuthenticationMethods = SshAuthenticationMethod.None;
                try
                {
                    LoginAsync(Environment.UserName, null, null).GetAwaiter().GetResult();
                }
                catch (Exception)
                {
                    // the server refuses "none"; a refused host key is checked below
                }
                finally
                {
                    Settings.SshParameters.AuthenticationMethods = allowed;
                }
            }

            if (!_hostKeyAccepted)
            {
                throw new InvalidOperationException("Not connected.");
            }

            return _noneMethod?.AllowedAuthentications?.ToList() ?? new List<string>();
        }

        /// <summary>Listens on a local port and forwards each connection through the server to the target.</summary>
        public SshTunnel StartOutgoingTunnel(string localHostName, int localPort, string targetHostName, int targetPort)
        {
            if (_client == null || !_client.IsConnected)
            {
                throw new InvalidOperationException("Not logged in.");
            }

            var port = new ForwardedPortLocal(string.IsNullOrEmpty(localHostName) ? "127.0.0.1" : localHostName, (uint)localPort, targetHostName, (uint)targetPort);
            _client.AddForwardedPort(port);
            port.Start();
            return new SshTunnel(port);
        }

        public Task<SshTunnel> StartOutgoingTunnelAsync(string localHostName, int localPort, string targetHostName, int targetPort, object state = null)
        {
            return Task.Run(() => StartOutgoingTunnel(localHostName, localPort, targetHostName, targetPort));
        }

        public void Disconnect()
        {
            _client?.Disconnect();
            _serverName = null;
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
            _serverName = null;
        }
    }
}
