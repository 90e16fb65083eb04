using System;
using System.Linq;
using System.Net;
using Dratanor.ConnectionManager.Common.Exceptions;
using Microsoft.Win32;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Checks before an RDP connection whether Windows policy denies outgoing NTLM
    /// (Lsa\MSV1_0 RestrictSendingNTLMTraffic = 2) for a connection that can only authenticate with NTLM: to an IP
    /// address or with a local account (no domain, ".", or the server's own name), unless the server is listed in
    /// ClientAllowedNTLMServers.
    /// </summary>
    public static class NtlmPreflight
    {
        private const string Msv10Key = @"SYSTEM\CurrentControlSet\Control\Lsa\MSV1_0";
        private const int DenyAll = 2;

        /// <summary>The error to show when NTLM is needed and denied, else null.</summary>
        public static DetailedException CheckOutgoingNtlmBlocked(string server, string domain, string userName)
        {
            using var key = Registry.LocalMachine.OpenSubKey(Msv10Key);
            if (key == null || !(key.GetValue("RestrictSendingNTLMTraffic") is int restriction) || restriction != DenyAll)
                return null;

            var host = server?.Split(':')[0] ?? string.Empty;
            var localAccount = string.IsNullOrEmpty(domain) && (userName == null || !userName.Contains('\\') && !userName.Contains('@'))
                               || domain == "."
                               || string.Equals(domain, host, StringComparison.OrdinalIgnoreCase);
            if (!IPAddress.TryParse(host, out _) && !localAccount)
                return null;

            var allowed = key.GetValue("ClientAllowedNTLMServers") as string[] ?? new string[0];
            if (allowed.Any(a => IsMatch(host, a.Trim())))
                return null;

            return new DetailedException
            {
                Title = "NTLM authentication is blocked",
                Message = $"The connection to {host} needs NTLM authentication, which the Windows policy of this computer denies.",
                Details = @"HKLM\" + Msv10Key + " RestrictSendingNTLMTraffic = 2. Connect by the server's DNS name with a domain account, or add the server to ClientAllowedNTLMServers."
            };
        }

        private static bool IsMatch(string host, string pattern)
        {
            if (pattern.StartsWith("*"))
                return host.EndsWith(pattern.Substring(1), StringComparison.OrdinalIgnoreCase);
            return string.Equals(host, pattern, StringComparison.OrdinalIgnoreCase);
        }
    }
}
