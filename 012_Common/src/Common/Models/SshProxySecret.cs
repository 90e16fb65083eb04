/*
 * SSH proxy connection fields: host, port, user name and key fingerprint, with the password held
 * as SecStr.
 */
using Dratanor.ConnectionManager.SecureStrings;

namespace Dratanor.ConnectionManager.Common.Models
{
    public interface SshProxySecret
    {
        string SshProxyHost { get; set; }
        int SshProxyPort { get; set; }
        string SshProxyUserName { get; set; }
        SecStr SshProxyPassword { get; set; }
        string SshPublicKeyFingerPrint { get; set; }
    }
}
