/*
 * Bundles a user's RDP, SSH and tab naming defaults and compares them field by field. Equals
 * checks a chosen list of RDP and SSH properties rather than whole objects. A property added to
 * RdpSecret or SshSecret is therefore ignored until it is added to that list.
 */
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class UserSettings : IEquatable<UserSettings>
    {
        public RdpSecret RdpSettings { get; set; }

        public SshSecret SshSettings { get; set; }

        public TabNamingSettings TabNamingSettings { get; set; }

        /// <summary>
        /// RdpSettings and SshSettings are read directly on both sides, so both must be set. Shared
        /// drives and terminal colors go through null-aware helpers. Tab naming uses ?., so a
        /// missing block yields null. Two missing blocks compare equal, but null against a set
        /// false is unequal, because null == false is false for bool?.
        /// </summary>
        public bool Equals(UserSettings? other)
        {
            return this.RdpSettings.Audio == other.RdpSettings.Audio
                && this.RdpSettings.AutoExpand == other.RdpSettings.AutoExpand
                && this.RdpSettings.ColorDepth == other.RdpSettings.ColorDepth
                && this.RdpSettings.DesktopSize == other.RdpSettings.DesktopSize
                && this.RdpSettings.ShortcutsMode == other.RdpSettings.ShortcutsMode
                && this.RdpSettings.RemapMacShortcutsToWindows == other.RdpSettings.RemapMacShortcutsToWindows
                && RdpSecret.SharedLocalDrivesEquals(this.RdpSettings.SharedLocalDrives, other.RdpSettings.SharedLocalDrives)
                && this.RdpSettings.IsLocalSmartCardsEnabled == other.RdpSettings.IsLocalSmartCardsEnabled
                && this.RdpSettings.IsWebAuthnRedirectionEnabled == other.RdpSettings.IsWebAuthnRedirectionEnabled
                && this.RdpSettings.IsLocalClipboardEnabled == other.RdpSettings.IsLocalClipboardEnabled
                && this.RdpSettings.IsLocalPrinterEnabled == other.RdpSettings.IsLocalPrinterEnabled
                && this.RdpSettings.IsLocalDrivesEnabled == other.RdpSettings.IsLocalDrivesEnabled
                && this.RdpSettings.IsRecordAudio == other.RdpSettings.IsRecordAudio
                && this.RdpSettings.RunAsAdmin == other.RdpSettings.RunAsAdmin
                && this.SshSettings.CharacterSet == other.SshSettings.CharacterSet
                && this.SshSettings.Font == other.SshSettings.Font
                && this.SshSettings.FontSize == other.SshSettings.FontSize
                && SshTerminalColors.Equals(this.SshSettings.TerminalColors, other.SshSettings.TerminalColors)
                && this.TabNamingSettings?.DisplayServerNameBeforeSecretName == other.TabNamingSettings?.DisplayServerNameBeforeSecretName
                && this.TabNamingSettings?.ReplaceLocalSecretNameWithMapped == other.TabNamingSettings?.ReplaceLocalSecretNameWithMapped;
        }
    }
}
