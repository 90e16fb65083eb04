/*
 * Shared constant strings: a named-pipe server name, and the host name that CreateManifest writes
 * into the manifest.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public class Consts
    {
        public const string NamedPipesServerName = "Dratanor.ConnectionManager.WebPasswords.Win";
        public const string HostName = "com.dratanor.cm.message_host";
    }
}
