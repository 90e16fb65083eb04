/*
 * Extension methods give host and port strings for an MstscLauncherArguments, both derived from
 * its Computer value through Utills.
 */
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    static class LauncherArgumentsExtensions
    {
        public static string GetHost(this MstscLauncherArguments s)
        {
            return Utills.GetHostFromComputerName(s.Computer);
        }
        public static string GetPort(this MstscLauncherArguments s)
        {
            // A port found in Computer takes precedence over the Port field.
            if (Utills.TryGetValidPortFromComputerName(s.Computer, out var port)) { return port; }

            return s.Port.ToString();
        }
    }
}
