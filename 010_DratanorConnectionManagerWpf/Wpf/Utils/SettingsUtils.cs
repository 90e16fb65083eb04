using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    public static class AppSettingsUtils
    {
        /// <summary>The data folder path with its environment variables (%APPDATA%...) expanded.</summary>
        public static string ResolveAppDataFolder(string path)
        {
            return string.IsNullOrWhiteSpace(path) ? path : Environment.ExpandEnvironmentVariables(path);
        }
    }
}

namespace Dratanor.ConnectionManager.Wpf
{
    /// <summary>RDP client settings read from the registry config (AppSettings.GetConfigValue(WindowsConfigKey, ...)).</summary>
    public enum WindowsConfigKey
    {
        RDPBitmapPersistence,
        RDPCompress,
        RDPNetworkConnectionType,
        RDPClientProtocolSpec,
        RDPPerformanceFlags,
        RDPBandwidthDetection,
        RDPAcceleratorPassthrough,
        RDPSuppressVerificationWarnings
    }
}

namespace Dratanor.ConnectionManager.Wpf.Utils
{
    /// <summary>
    /// The handler of the Secret Server launcher protocol (sslauncher:) in the registry: the machine-wide one is the
    /// installed Secret Server launcher, the current user's choice overrides it.
    /// </summary>
    internal static class RegUtils
    {
        private const string CommandKey = @"Software\Classes\sslauncher\shell\open\command";
        private const string ConnectionManagerHandler = "Dratanor.ConnectionManager.Win.ProtocolHandler.exe";

        /// <summary>Paths of the installed launchers other than Connection Manager's protocol handler.</summary>
        public static IEnumerable<string> GetAvailableExternalLaunchers()
        {
            var path = ExecutablePath(ReadCommand(Registry.LocalMachine));
            return string.IsNullOrEmpty(path) || path.EndsWith(ConnectionManagerHandler, StringComparison.OrdinalIgnoreCase)
                ? Enumerable.Empty<string>()
                : new[] { path };
        }

        /// <summary>The command line of the active launcher, or an empty string.</summary>
        public static string GetActiveSL()
        {
            return ReadCommand(Registry.CurrentUser) ?? ReadCommand(Registry.LocalMachine) ?? string.Empty;
        }

        public static void SetActiveLauncherForCurrentUser(string command)
        {
            using var key = Registry.CurrentUser.CreateSubKey(CommandKey);
            key.SetValue(string.Empty, command);
        }

        private static string ReadCommand(RegistryKey root)
        {
            using var key = root.OpenSubKey(CommandKey);
            return key?.GetValue(string.Empty) as string;
        }

        private static string ExecutablePath(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return null;
            command = command.Trim();
            if (command.StartsWith("\""))
            {
                var end = command.IndexOf('"', 1);
                return end > 0 ? command.Substring(1, end - 1) : command.Trim('"');
            }

            var space = command.IndexOf(' ');
            return space > 0 ? command.Substring(0, space) : command;
        }
    }
}
