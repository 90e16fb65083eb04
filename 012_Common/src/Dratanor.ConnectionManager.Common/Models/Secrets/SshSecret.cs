/*
 * Describes one SSH connection: target and port, and a password or private key (given as a file
 * path or an in-memory buffer) with its passphrase. It also holds the terminal font, character set
 * and colors, and a list of tunnels. A new instance starts with one built-in SSH launcher. Equals
 * compares identity, paths and connection settings, and Dispose releases the Password and
 * Passphrase SecStr values.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SshSecret : LocalSecret, IEquatable<SshSecret>, IDisposable
    {
        public SshSecret() : base(SecretType.Ssh)
        {
            // Assigns a fresh list with a single SSH Console Connection launcher, so each new
            // SshSecret offers that one launcher until callers add more.
            Launchers = new List<SecretLauncher>();
            Launchers.Add(new SecretLauncher() { Name = "SSH Console Connection", Type = SecretType.Ssh });
        }
        public string TargetComputerName { get; set; }
        public string Port { get; set; }
        public string UserName { get; set; }
        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public SecStr Password { get; set; }
        public string PrivateKeyFile { get; set; }
        public byte[] PrivateKeyBuffer { get; set; }
        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public SecStr Passphrase { get; set; }
        public string CharacterSet { get; set; }
        public string Font { get; set; }
        public int FontSize { get; set; }
        public List<SshTunnel> Tunnels { get; set; }
        public SshTerminalColors TerminalColors { get; set; }
        public bool IsSshProxy { get; set; }

        /// <summary>
        /// Tunnels match when both references are the same, including both null, or when both lists
        /// are non-null with equal elements in the same order. Null against an empty list is
        /// therefore unequal, unlike the drive arrays in RdpSecret. Colors are compared through the
        /// static SshTerminalColors.Equals.
        /// </summary>
        public bool Equals(SshSecret other)
        {
            return Id == other.Id
                && SecretRepositoryId == other.SecretRepositoryId
                && ParentFolderId == other.ParentFolderId
                && Name == other.Name
                && Font == other.Font
                && FontSize == other.FontSize
                && ComputerName == other.ComputerName
                && CharacterSet == other.CharacterSet
                && Passphrase == other.Passphrase
                && PrivateKeyFile == other.PrivateKeyFile
                && Port == other.Port
                && FolderPath == other.FolderPath
                && (Tunnels == other.Tunnels || (Tunnels != null && other.Tunnels != null && Tunnels.SequenceEqual(other.Tunnels)))
                && FullPath == other.FullPath
                && SshTerminalColors.Equals(TerminalColors, other.TerminalColors)
                && ProxySiteId == other.ProxySiteId;
        }

        public void Dispose()
        {
            Password?.Dispose();
            Passphrase?.Dispose();
        }
    }
}
