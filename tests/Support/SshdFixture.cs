using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Dratanor.ConnectionManager.Tests.Support
{
    /// <summary>
    /// Class fixture: Debian's OpenSSH sshd (installed by .ci/run) on 127.0.0.1 and a free port, with an ed25519 host key
    /// and a client key pair made in a temp folder; password and public key login for the test user that .ci/run creates.
    /// </summary>
    public sealed class SshdFixture : IDisposable
    {
        private const string SshdPath = "/usr/sbin/sshd";
        private readonly Process process;
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

        public SshdFixture()
        {
            if (!File.Exists(SshdPath))
            {
                throw new InvalidOperationException($"{SshdPath} is missing: install Debian's openssh-server (bash .ci/run does).");
            }

            if (!File.ReadLines("/etc/passwd").Any(line => line.StartsWith(User + ":")))
            {
                throw new InvalidOperationException($"The test user '{User}' is missing: bash .ci/run creates it.");
            }

            Folder = Directory.CreateTempSubdirectory("dcm-sshd-").FullName;
            var hostKey = Path.Combine(Folder, "ssh_host_ed25519_key");
            PrivateKeyPath = Path.Combine(Folder, "id_ed25519");
            Run("ssh-keygen", "-q", "-t", "ed25519", "-N", "", "-f", hostKey);
            Run("ssh-keygen", "-q", "-t", "ed25519", "-N", PrivateKeyPassphrase, "-f", PrivateKeyPath);

            // As Core records it: "{algorithm}-{bits}-{base64 SHA-256 of the key blob, no padding}", upper case.
            var bitsAndHash = Run("ssh-keygen", "-l", "-E", "sha256", "-f", hostKey + ".pub").Split(' ');
            var algorithm = File.ReadAllText(hostKey + ".pub").Split(' ')[0];
            HostKeyFingerprint = $"{algorithm}-{bitsAndHash[0]}-{bitsAndHash[1].Substring("SHA256:".Length)}".ToUpper();

            // sshd reads authorized_keys as the user: the folder must be open to it.
            var authorizedKeys = Path.Combine(Folder, "authorized_keys");
            File.Copy(PrivateKeyPath + ".pub", authorizedKeys);
            File.SetUnixFileMode(Folder, (UnixFileMode)0b111_101_101);
            File.SetUnixFileMode(authorizedKeys, (UnixFileMode)0b110_100_100);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var config = Path.Combine(Folder, "sshd_config");
            File.WriteAllLines(config, new[]
            {
                "ListenAddress " + Host,
                "Port " + Port,
                "HostKey " + hostKey,
                "PidFile none",
                "UsePAM no",
                "StrictModes no",
                "PasswordAuthentication yes",
                "PubkeyAuthentication yes",
                "AuthorizedKeysFile " + authorizedKeys,
                "AllowUsers " + User,
            });
            Directory.CreateDirectory("/run/sshd");

            var start = new ProcessStartInfo(SshdPath) { UseShellExecute = false, RedirectStandardError = true };
            foreach (var argument in new[] { "-D", "-e", "-f", config })
            {
                start.ArgumentList.Add(argument);
            }

            process = Process.Start(start);
            process.ErrorDataReceived += (_, e) => log.Enqueue(e.Data);
            process.BeginErrorReadLine();
            for (var i = 0; i < 100 && !process.HasExited; i++)
            {
                try
                {
                    using var client = new TcpClient(Host, Port);
                    return;
                }
                catch (SocketException)
                {
                }

                Thread.Sleep(100);
            }

            Dispose();
            throw new InvalidOperationException("sshd did not start: " + Log);
        }

        public string Host => "127.0.0.1";

        public int Port { get; }

        public string User => "dcmtest";

        /// <summary>The test user's password, as .ci/run sets it.</summary>
        public string Password => "dcm-Test-Pass1";

        /// <summary>OpenSSH ed25519 private key (with <see cref="PrivateKeyPassphrase"/>) whose public key sshd accepts.</summary>
        public string PrivateKeyPath { get; }

        public string PrivateKeyPassphrase => "dcm-Key-Pass1";

        /// <summary>The host key fingerprint as SshLoginManager stores it, e.g. "SSH-ED25519-256-…".</summary>
        public string HostKeyFingerprint { get; }

        public string Folder { get; }

        /// <summary>sshd's log so far (-e: to standard error), for failure messages.</summary>
        public string Log => string.Join(Environment.NewLine, log);

        public void Dispose()
        {
            if (process != null)
            {
                if (!process.HasExited)
                {
                    process.Kill(true);
                }

                process.WaitForExit();
                process.Dispose();
            }

            Directory.Delete(Folder, true);
        }

        private static string Run(string file, params string[] arguments)
        {
            var start = new ProcessStartInfo(file) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }

            using var run = Process.Start(start);
            var output = run.StandardOutput.ReadToEnd();
            var error = run.StandardError.ReadToEnd();
            run.WaitForExit();
            if (run.ExitCode != 0)
            {
                throw new InvalidOperationException($"{file} {string.Join(" ", arguments)} failed: {error}");
            }

            return output;
        }
    }
}
