/*
 * Describes one Remote Desktop connection: target host and port, credentials, display and
 * device-redirection options, an optional SSH proxy hop, shared drives and raw RDP file content. A
 * new instance starts with one built-in launcher of type Rdp. Equals compares inherited identity
 * and path fields along with the connection settings. It hands the shared-drive arrays to
 * SharedLocalDrivesEquals, so null and empty arrays match. Dispose releases the two SecStr
 * credentials, Password and SshProxyPassword.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class RdpSecret: LocalSecret, IEquatable<RdpSecret>, SshProxySecret, IDisposable
    {
        public RdpSecret() : base(SecretType.Rdp)
        {
            // Assigns a fresh list holding exactly one Remote Desktop Connection launcher, so each
            // new RdpSecret offers that single launcher until callers add more.
            Launchers = new List<SecretLauncher>();
            Launchers.Add(new SecretLauncher() { Name = "Remote Desktop Connection", Type = SecretType.Rdp });
        }

        public string Domain { get; set; }
        /// <summary>
        /// Port is kept as text and Equals compares it as a string, so "1" and "01" count as
        /// different ports.
        /// </summary>
        public string Port { get; set; }
        public string UserName { get; set; }

        /// <summary>
        /// Stored as SecStr and written through SecStrNewtonsoftJsonConverter instead of
        /// Newtonsoft's default property handling; released in Dispose.
        /// </summary>
        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public SecStr Password { get; set; }
        public ColorDepth ColorDepth { get; set; }
        public DesktopSize DesktopSize { get; set; }
        /// <summary>
        /// Width and height take part in Equals whatever DesktopSize is set to.
        /// </summary>
        public int CustomWidth { get; set; }
        public int CustomHeight { get; set; }
        public AudioResources Audio { get; set; }
        public WindowsShortcutsMode ShortcutsMode { get; set; }
        public bool RemapMacShortcutsToWindows { get; set; }
        public bool IsLocalSmartCardsEnabled { get; set; }
        public bool IsWebAuthnRedirectionEnabled { get; set; }
        public bool IsLocalClipboardEnabled { get; set; }
        public bool IsLocalPrinterEnabled { get; set; }
        public bool IsLocalDrivesEnabled { get; set; }
        public bool IsRecordAudio { get; set; }
        public bool RunAsAdmin { get; set; }
        public bool AutoExpand { get; set; }

        /// <summary>
        /// Every SSH hop field from here through SshPublicKeyFingerPrint takes part in Equals; note
        /// that SshProxyPort is an int while Port above is a string.
        /// </summary>
        public bool UseSshProxy { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }

        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public SecStr SshProxyPassword { get; set; }
        public string SshPublicKeyFingerPrint { get; set; }

        public string[] SharedLocalDrives { get; set; }
        public string TargetComputerName { get; set; }
        public bool IsRdpProxy { get; set; }
        public string RdpFileContent { get; set; }

        /// <summary>
        /// Treats null and zero-length arrays as the same empty set; otherwise both must be
        /// non-empty and hold the same drives in the same order. For example, null against an empty
        /// array gives true, while {"C","D"} against {"D","C"} gives false because SequenceEqual is
        /// order-sensitive.
        /// </summary>
        public static bool SharedLocalDrivesEquals(string[] one, string[] other)
        {
            if (one == null || one.Length == 0)
                return other == null || other.Length == 0;
            else
                return other != null && other.Length > 0 && one.SequenceEqual(other);
        }

        /// <summary>
        /// Because FolderPath and FullPath are included, two copies of one secret filed at
        /// different paths are unequal. SecStr fields are compared with ==, so their result follows
        /// however SecStr defines that operator.
        /// </summary>
        public bool Equals(RdpSecret other)
        {
            return
                    Id == other.Id
                    && SecretRepositoryId == other.SecretRepositoryId
                    && ParentFolderId == other.ParentFolderId
                    && Name == other.Name
                    && Audio == other.Audio
                    && ColorDepth == other.ColorDepth
                    && ComputerName == other.ComputerName
                    && DesktopSize == other.DesktopSize
                    && ShortcutsMode == other.ShortcutsMode
                    && RemapMacShortcutsToWindows == other.RemapMacShortcutsToWindows
                    && IsLocalSmartCardsEnabled == other.IsLocalSmartCardsEnabled
                    && IsWebAuthnRedirectionEnabled == other.IsWebAuthnRedirectionEnabled
                    && IsLocalClipboardEnabled == other.IsLocalClipboardEnabled
                    && IsLocalPrinterEnabled == other.IsLocalPrinterEnabled
                    && IsLocalDrivesEnabled == other.IsLocalDrivesEnabled
                    && Password == other.Password
                    && Port == other.Port
                    && UserName == other.UserName
                    && IsRecordAudio == other.IsRecordAudio
                    && FolderPath == other.FolderPath
                    && FullPath == other.FullPath
                    && CustomHeight == other.CustomHeight
                    && CustomWidth == other.CustomWidth
                    && AutoExpand == other.AutoExpand
                    && UseSshProxy == other.UseSshProxy
                    && SshProxyHost == other.SshProxyHost
                    && SshProxyPort == other.SshProxyPort
                    && SshProxyUserName == other.SshProxyUserName
                    && SshProxyPassword == other.SshProxyPassword
                    && SshPublicKeyFingerPrint == other.SshPublicKeyFingerPrint
                    && SharedLocalDrivesEquals(SharedLocalDrives, other.SharedLocalDrives)
                    && TargetComputerName == other.TargetComputerName
                    && Domain == other.Domain
                    && RunAsAdmin == other.RunAsAdmin
                    && RdpFileContent == other.RdpFileContent
                    && ProxySiteId == other.ProxySiteId;
        }

        /// <summary>
        /// The null-conditional calls skip credentials that were never set.
        /// </summary>
        public void Dispose()
        {
            Password?.Dispose();
            SshProxyPassword?.Dispose();
        }
    }
}
