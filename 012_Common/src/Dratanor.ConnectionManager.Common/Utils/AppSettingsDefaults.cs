using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common
{
    /// <summary>
    /// Hard-coded default values of the configuration keys, used when neither the admin config,
    /// the per-user config nor the environment holds a value.
    /// </summary>
    public static class AppSettingsDefaults
    {
        private static readonly Dictionary<GeneralConfigKey, string> Defaults = new Dictionary<GeneralConfigKey, string>
        {
            { GeneralConfigKey.DefaultAppDataFolder, "%APPDATA%\\Dratanor\\ConnectionManager" },
            { GeneralConfigKey.CompanySharedFolderName, "Dratanor" },
            { GeneralConfigKey.LogLevel, "Information" },
            { GeneralConfigKey.DevModeKey, "0" },
            { GeneralConfigKey.Encrypted, "false" },
            { GeneralConfigKey.DisableLocalVaultFeature, "0" },
            { GeneralConfigKey.AutoReauthenticate, "" },
            { GeneralConfigKey.PreferredAuthentications, "publickey,keyboard-interactive,password" },
            { GeneralConfigKey.ShowDisconnectMessage, "True" },
            { GeneralConfigKey.ConnectionTimeout, "60" },
            { GeneralConfigKey.SSHConnectionTimeout, "30" },
            { GeneralConfigKey.ScreenshotIntervalMilliseconds, "1000" },
            { GeneralConfigKey.AdjustableScreenshotIntervalList, "1000,2000,5000,10000" },
            { GeneralConfigKey.ScreenshotsQueueLimit, "10" },
            { GeneralConfigKey.SmartCardForceUse, "false" },
            { GeneralConfigKey.DisableClipboardClientToServer, "false" },
            { GeneralConfigKey.DisableClipboardServerToClient, "false" },
            { GeneralConfigKey.ExcludeWebAuthNRedirectionFlag, "0" },
            { GeneralConfigKey.UseSoftwareRenderMode, "false" },
            { GeneralConfigKey.EnableNDIForSSLWindow, "false" },
            { GeneralConfigKey.FixCertificateIssue, "false" },
            { GeneralConfigKey.DisableSSHttpsCheck, "false" },
            { GeneralConfigKey.CertificateClientProvider, "" },
            { GeneralConfigKey.CertificateThumbprintMap, "" },
            { GeneralConfigKey.UserSSLCertificateSelectingMode, "" },
            { GeneralConfigKey.UserSSLCertificatesThumbprint, "" },
            { GeneralConfigKey.WebPasswordSupportedBrowsers, "" },
            { GeneralConfigKey.WebPasswordsAllowedExtensions, "" },
            { GeneralConfigKey.AppUpdateFeatures, "" },
            { GeneralConfigKey.TrainingDialogWebLauncherHide, "false" },
            { GeneralConfigKey.AESKey, "" },
            { GeneralConfigKey.DataTenant, "" },
            { GeneralConfigKey.RepositoryGuidsToRemove, "" },
        };

        public static string GetDefaultValue(GeneralConfigKey key, bool allowNull = true)
        {
            if (Defaults.TryGetValue(key, out var value))
                return value;

            if (allowNull)
                return null;

            throw new KeyNotFoundException($"There is no default value for the config key {key}");
        }
    }
}
