using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Encryption;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    /// <summary>
    /// Application-wide settings. Most members are read-only; the few setters let the data folder,
    /// modes, keys and some flags change at run time.
    /// </summary>
    public interface IAppSettings
    {
        string AppName { get; }
        string AboutLocalVaultUrl { get; }
        string AppDataFolder { get; set; }
        /// <summary>
        /// Fixed default, kept apart from AppDataFolder, which can be reassigned; read this one
        /// when the original location is needed.
        /// </summary>
        string DefaultAppDataFolder { get; }
        string AppSharedDataFolder { get; }
        string LocalStorageFileName { get; }
        string AppSettingsFileName { get; }
        string BackupFileName { get; }
        string ApprovedSsUrlStorageFileName { get; }
        string PublicKeyFingerprintStorageFileName { get; }
        string TlsValidationBypassStorageFileName { get; }
        IList<string> ExternalLauncherFolders { get; }

        ApplicationMode ApplicationMode { get; set; }

        DataFormatType StorageMode { get; set; }

        UserSettings DefaultUserSettings { get; }
        bool FrequentScreenShots { get; }
        bool IsMacApp { get; }
        bool MonitorProtocolHandlerFolder { get; }
        int ApplicationProcessId { get; }
        bool UseAltSelectAppModeUi { get; }
        bool IsAppInLockedMode { get; }
        int SSUrlVerificationType { get; }
        bool SSHttpsCheckEnabled { get; }
        List<string> AllowedDomains { get; }
        /// <summary>
        /// Both keys are settable, and the getters return whatever was last assigned, so replacing
        /// one changes what later callers receive.
        /// </summary>
        PasswordDerivedKey LocalStorageKey { get; set; }
        PasswordDerivedKey OfflineCacheKey { get; set; }
        bool DisableCheckCertificateRevocationList { get; }
        bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
        int TokenExpirationDelay { get; }
        bool ShowDisconnectMessage { get; }
        bool SettingsAutoBackup { get; }
        string SettingsAutoBackupInterval { get; }
        string PreferredAuthentications { get; }
        string AutoReauthenticate { get; set; }
        int TokenExpirationWarningDelay { get; }
        int ScreenshotsQueueLimit { get; }

        string AdjustableScreenshotIntervalList { get; }
        int ScreenshotIntervalMilliseconds { get; }
        int SSHConnectionTimeout { get; }
        bool AltOrOptionAsMetaKey { get; }
        Task ActivateApplication();
        bool DoNotShowWebBrowserError { get; set; }

        /// <summary>
        /// Reads the application config value in the following order:
        /// 1. Admin Config (AppConfig.json)
        /// 2. Per-User Config (UserSetttings.json)
        /// 3. Environment Variable (DefaultProductConfig.json)
        /// Finally, if there is no value from the 3 locations above it returns the default value. Default values are hardcoded.
        /// </summary>
        /// <param name="key">Key to retrieve</param>
        /// <param name="allowNull">If allow null is false and there is no default value for the key it will throw an exception</param>
        /// <param name="perUserOnly">If per user only is true it will not get from the admin, default environment or hardcoded values</param>
        string GetConfigValue(GeneralConfigKey key, bool allowNull = false, bool perUserOnly = false);

        /// <summary>
        /// Returns true if the value exists, otherwise false and result will be set to default value for T
        /// </summary>
        bool GetConfigValue<T>(GeneralConfigKey key, out T result);

        /// <summary>
        /// Gets the Generic config value. Will throw an exception if nothing is found
        /// </summary>
        T GetConfigValue<T>(GeneralConfigKey key);

        /// <summary>
        /// Writes only the per-user layer. GetConfigValue reads admin config first, so a per-user
        /// value has no visible effect on a key the admin has set.
        /// </summary>
        bool SetConfigPerUserValue(GeneralConfigKey key, string value);

        /// <summary>
        /// Reads only the admin set config value. Does not check per-user config nor anything else.
        /// If value is not found it returns null.
        /// </summary>
        string GetAdminConfigValue(GeneralConfigKey key);
    }
}
