using System;
using System.Net;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public partial class PrepareLauncherResult
    {
        public PrepareLauncherResult()
        {
        }

        /// <summary>The result of a started launcher session.</summary>
        internal PrepareLauncherResult(LaunchedSecretRecord record)
        {
            success = record != null;
            launcherUrl = record == null ? null : new LauncherUrl
            {
                apiVersion = record.apiVersion,
                baseUrl = record.baseUrl,
                encodedUrl = record.encodedUrl,
                requestGuid = record.guid ?? Guid.Empty,
                sessionGuid = record.sessionGuid ?? Guid.Empty,
                ssUrl = record.ssUrl,
                type = record.launcherType
            };
        }

        internal static PrepareLauncherResult ErrorResult(HttpStatusCode code, BadRequestResponse badRequestResponse)
        {
            return new PrepareLauncherResult { success = false, errorMessage = badRequestResponse?.Message ?? code.ToString() };
        }
    }

    /// <summary>The Connection Manager user settings beside the server's own settings.</summary>
    partial class ConnectionManagerSettingsResponse
    {
        public string DesktopStart { get; set; }
        public string DesktopClientType { get; set; }
        public string TunnelEnabled { get; set; }
        public string IsShowPassword { get; set; }
        public string LicenceIsValid { get; set; }
        public string ExperimentalBorderTheme { get; set; }
        public string TenantDomainPath { get; set; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SoapService
{
    /// <summary>Values of the launcher arguments with a meaning of their own.</summary>
    internal static class LauncherArgumentsConstants
    {
        /// <summary>CredentialProxyType of an RDP launch through the RDP proxy (gateway).</summary>
        public const string GatewayKeyword = "RdpProxy";
    }
}

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>Values of GeneralConfigKey.CertificateClientProvider.</summary>
    internal static class HttpConstants
    {
        public const string CertificateProviderFromBrowser = "Browser";
        public const string CertificateProviderFromCMWindow = "CMWindow";
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Converters
{
    partial class SecretPropertyProfile
    {
        private const string _passwordNameKeyWord = "Password";
        private const string _passwordSlugKeyWord = "password";
    }
}
