/*
 * Same host and port lookup as the MstscLauncherArguments extensions, applied to
 * PuttyLauncherArguments and reading its Host value.
 */
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    static class PuttyLauncherArgumentsExtensions
    {
        public static string GetHost(this PuttyLauncherArguments s)
        {
            return Utills.GetHostFromComputerName(s.Host);
        }
        public static string GetPort(this PuttyLauncherArguments s)
        {
            // The Port field is only a fallback when Host yields no valid port.
            if (Utills.TryGetValidPortFromComputerName(s.Host, out var port)) { return port; }

            return s.Port.ToString();
        }
    }
}
