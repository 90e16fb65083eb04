using System;

namespace Dratanor.ConnectionManager.SecretServer.Constants
{
    /// <summary>
    /// Constant Values for Secret Server
    /// </summary>
    public static class SecretServerVersion
    {
        /// <summary>
        /// Minimum Secret Server version required.
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version MinimumRequiredVersion = new Version("9.2.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version on Secret Server that begin to support the secret state method
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version MinimumVersionSupportsSecretStateMethod = new Version("10.7.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version on Secret Server that begin to support the new templates method
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version MinimumVersionSupportsNewTemplatesMethod = new Version("10.7.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version on Secret Server that begin to support the secret launchers V2 method
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version MinimumVersionSupportsGetSecretLaunchersV2 = new Version("11.4.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version on Secret Server that begin to support searching secrets by multiple templates
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version SupportsSecretSearchByMultipleTemplates = new Version("11.7.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version on Secret Server that begin to support new Authentication method ExternalBrowser
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version SupportsExternalBrowserLogin = new Version("12.1.0");
#pragma warning restore S2386 // Public constant members should not be used

        /// <summary>
        /// Version with with new method ReadSecret and SaveSecret must be used
        /// </summary>
#pragma warning disable S2386 // Public constant members should not be used
        public static readonly Version MinimumVersionSupportsNewSecretsEdit = new Version("12.2.0");
#pragma warning restore S2386 // Public constant members should not be used

    }
}
