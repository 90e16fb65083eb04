/*
 * Base for platform-specific application settings. Subclasses supply fixed names, folders, feature
 * flags and the raw configuration lookup, and this class adds normalization and typed reads on
 * top. Values flow from GetConfigValueInternal into GetConfigValue, which falls back to
 * AppSettingsDefaults when a value is empty and rewrites boolean-like text as "1" or "0". The
 * generic overloads then convert that string to the requested type through a TypeDescriptor
 * converter. Per-user writes and admin reads are left entirely to subclasses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Encryption;
using Dratanor.ConnectionManager.Common.Utils;

namespace Dratanor.ConnectionManager.Common
{
    public abstract class AppSettingsBase : IAppSettings
    {
        #region Constants
        public abstract string AppName { get; }

        public abstract string AboutLocalVaultUrl { get; }

        public abstract string AppDataFolder { get; set; }

        public abstract string DefaultAppDataFolder { get; }

        public abstract string AppSharedDataFolder { get; }

        public abstract string LocalStorageFileName { get; }

        public abstract string AppSettingsFileName { get; }

        public abstract string BackupFileName { get; }

        public abstract string ApprovedSsUrlStorageFileName { get; }

        public abstract string PublicKeyFingerprintStorageFileName { get; }

        public abstract string TlsValidationBypassStorageFileName { get; }

        public abstract IList<string> ExternalLauncherFolders { get; }
        #endregion

        #region Main Properties
        public abstract ApplicationMode ApplicationMode { get; set; }

        public abstract DataFormatType StorageMode { get; set; }

        public abstract UserSettings DefaultUserSettings { get; }

        public abstract bool FrequentScreenShots { get; }

        public abstract bool IsMacApp { get; }

        public abstract bool MonitorProtocolHandlerFolder { get; }

        public abstract int ApplicationProcessId { get; }

        public abstract bool UseAltSelectAppModeUi { get; }

        public abstract bool IsAppInLockedMode { get; }

        public abstract int SSUrlVerificationType { get; }
        public abstract bool SSHttpsCheckEnabled { get; }
        public abstract List<string> AllowedDomains { get; }

        public abstract PasswordDerivedKey LocalStorageKey { get; set; }
        public abstract PasswordDerivedKey OfflineCacheKey { get; set; }

        public abstract bool DisableCheckCertificateRevocationList { get; }

        public abstract bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }

        public abstract int TokenExpirationDelay { get; }

        public abstract bool ShowDisconnectMessage { get; }

        public abstract string PreferredAuthentications { get; }

        public abstract string AutoReauthenticate { get; set; }

        public abstract int TokenExpirationWarningDelay { get; }

        public abstract int ScreenshotsQueueLimit { get; }

        public abstract string AdjustableScreenshotIntervalList { get; }

        public abstract int ScreenshotIntervalMilliseconds { get; }

        public abstract int SSHConnectionTimeout { get; }

        public abstract bool AltOrOptionAsMetaKey { get; }

        public abstract bool SettingsAutoBackup { get; }

        public abstract string SettingsAutoBackupInterval { get; }

        public abstract bool DoNotShowWebBrowserError { get; set; }
        #endregion

        #region InternalMethods
        /// <summary>
        /// Platform-specific raw lookup; perUserOnly is passed through from GetConfigValue, and a
        /// null or empty result makes the caller use the key's default.
        /// </summary>
        protected abstract string GetConfigValueInternal(GeneralConfigKey key, bool perUserOnly = false);

        public abstract bool SetConfigPerUserValue(GeneralConfigKey key, string value);

        public abstract string GetAdminConfigValue(GeneralConfigKey key);
        #endregion

        #region Instructions
        public abstract Task ActivateApplication();
        #endregion

        #region Utils
        /// <summary>
        /// Example: " TRUE " returns "1", "False" returns "0", and "yes" is returned exactly as
        /// stored.
        /// </summary>
        public virtual string GetConfigValue(GeneralConfigKey key, bool allowNull = false, bool perUserOnly = false)
        {
            var value = GetConfigValueInternal(key, perUserOnly);
            // allowNull is forwarded to AppSettingsDefaults; the generic reader passes true and
            // treats a null result as a missing value.
            if (value.IsNullOrEmpty())
                return AppSettingsDefaults.GetDefaultValue(key, allowNull);

            // Only this comparison copy is lowered and trimmed, so a value that is not
            // boolean-like keeps its original case and spacing.
            var str = value.ToLowerInvariant().TrimEnd().TrimStart();
            if (str == "1" || str == bool.TrueString.ToLower() || str == 1.ToString())
                return 1.ToString();

            if (str == "0" || str == bool.FalseString.ToLower() || str == 0.ToString())
                return 0.ToString();

            return value;
        }

        /// <summary>
        /// Returns false only when no value, configured or default, is found. It returns true
        /// whenever a value exists, even if the converter cannot read it, and result then stays
        /// default(T).
        /// </summary>
        public bool GetConfigValue<T>(GeneralConfigKey key, out T result)
        {
            result = default(T);
            var value = GetConfigValue(key, allowNull: true);
            // For bool targets, the canonical "1" and "0" are turned into "True" and "False" so
            // the bool converter can parse them, e.g. "1" becomes true.
            if (value is not null && typeof(T) == typeof(bool) && (value == 1.ToString() || value == 0.ToString()))
                value = (value == 1.ToString()).ToString();
            if (value is not null)
            {
                // ConvertFrom throws when the text does not fit T, e.g. "abc" for int, and that
                // exception passes to the caller.
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                if (converter != null)
                {
                    if (converter.CanConvertFrom(value.GetType()))
                    {
                        result = (T)converter.ConvertFrom(value);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// This form drops the success flag, so a missing value and a stored default look the same,
        /// e.g. 0 for int.
        /// </summary>
        public T GetConfigValue<T>(GeneralConfigKey key)
        {
            T value;
            if (GetConfigValue(key, out value))
                return value;
            return default(T);
        }
        #endregion
    }
}
