/*
 * Provides the Windows application settings, drawn from three stores: the machine-wide admin
 * registry key, the per-user registry key and the user-scoped Settings.Default.
 * GetConfigValueInternal and GetConfigValue try the admin key first unless perUserOnly is set, so
 * an administrator value overrides anything per-user. After that they fall back to
 * Settings.Default for a few keys or to the per-user key. Properties either read Settings.Default
 * directly and save on every set, or go through the base GetConfigValue and parse the string it
 * returns. Reading AppDataFolder has side effects: it may run a pending settings upgrade, consume
 * a one-time installer value and persist the resolved path.
 */
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Wpf.Models;
using Dratanor.ConnectionManager.Wpf.Utills;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Encryption;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Setting = Dratanor.ConnectionManager.Wpf.Utills.Setting;

namespace Dratanor.ConnectionManager.Wpf
{
    /// <summary>
    /// Persisted values live in the registry and the static Settings.Default, so separate instances
    /// see the same data; only the mode, storage and key properties are held per instance.
    /// </summary>
    public class AppSettings: AppSettingsBase, IAppSettings
    {
        private const string AppFolderNameStartWith = "Zendedex.Connection";
        private const string SettingsCompanyFolderName = "Zendedex_Software_Ltd";
        /// <summary>
        /// Captured once per process before first use of the type, so reading ApplicationProcessId
        /// does not query the process each time.
        /// </summary>
        private static readonly int appProcessId = Process.GetCurrentProcess().Id;
        private readonly ILogger<AppSettings> log;
        /// <summary>
        /// Holds a single folder under the user's temp directory; ExternalLauncherFolders returns
        /// this same list instance, so anything a caller adds is seen by every later reader of this
        /// object.
        /// </summary>
        private readonly List<string> externalLauncherFolders =
            new List<string> { Path.Combine(Path.GetTempPath(), Common.Constants.ExternalLauncherDefines.ExternalLauncherFolderName) };
        /// <summary>
        /// Machine-wide key under HKEY_LOCAL_MACHINE, read first by every lookup that is not
        /// per-user-only; deleting from it, as RemoveRegValue does, needs write access to that
        /// hive.
        /// </summary>
        private string AdminRegistryPath = @"SOFTWARE\Dratanor Inc.\Delinea Connection Manager\AdminConfig";
        /// <summary>
        /// Per-user key under HKEY_CURRENT_USER; SetConfigPerUserValue creates it on demand, and it
        /// is the last fallback for most lookups.
        /// </summary>
        private string CurrentUserRegistryPath = @"Software\Dratanor Inc.\Delinea Connection Manager\UserConfig";
        public AppSettings(ILoggerFactory logProvider)
        {
            log = logProvider.CreateLogger<AppSettings>();
        }

        /// <summary>
        /// Reading this property can write: it may upgrade and save Settings.Default and delete a
        /// registry value.
        /// </summary>
        public override string AppDataFolder 
        {
            get 
            {
                // A non-empty NeedUpgrade marks settings not yet migrated; Upgrade pulls values
                // from the previous version's settings, and clearing the flag before Save makes
                // the migration run once.
                if (!string.IsNullOrEmpty(Wpf.Properties.Settings.Default.NeedUpgrade))
                {
                    Wpf.Properties.Settings.Default.Upgrade();
                    Wpf.Properties.Settings.Default.NeedUpgrade = string.Empty;
                    Wpf.Properties.Settings.Default.Save();
                }

                // An installer may leave a folder path in the admin registry; it is copied into
                // Settings.Default once and then removed.
                var key = (string)GetConfigValue(GeneralConfigKey.InstallerAppDataFolder,false,false);
                if (!string.IsNullOrWhiteSpace(key))
                {
                    // RemoveRegValue runs before the assignment, so if deleting fails, for example
                    // without write access to HKEY_LOCAL_MACHINE, the installer path is not
                    // adopted and only a warning is logged; the value stays and is tried again on
                    // the next read.
                    try
                    {
                        // remove key after using it
                        RemoveRegValue(GeneralConfigKey.InstallerAppDataFolder);
                        Wpf.Properties.Settings.Default.AppDataFolder = key;
                        Wpf.Properties.Settings.Default.Save();
                    }
                    catch
                    {
                        log.LogWarning("Permission denied to remove AppDataFolder key set from installer");
                    }
                }

                // The stored folder is passed through ResolveAppDataFolder and written back only
                // when the result differs, so a plain read does not save every time.
                var path = Utills.AppSettingsUtils.ResolveAppDataFolder(Wpf.Properties.Settings.Default.AppDataFolder);
                if(path != Wpf.Properties.Settings.Default.AppDataFolder)
                {
                    Wpf.Properties.Settings.Default.AppDataFolder = path;
                    Wpf.Properties.Settings.Default.Save();
                }
                return path;
            }
            // Persists the new folder at once and points the log4net file at it, so log output
            // follows the data folder.
            set 
            {
                Wpf.Properties.Settings.Default.AppDataFolder = value;
                Wpf.Properties.Settings.Default.Save();

                //update log4net location    
                Log4netUtils.UpdateLogFileLocation(value);
            }
        }

        /// <summary>
        /// Opens the admin key writable; OpenSubKey returns null when the key is absent, and
        /// DeleteValue throws when the named value is missing, so the caller's catch handles those
        /// cases.
        /// </summary>
        private void RemoveRegValue(GeneralConfigKey configKey)
        {
            using var key = Registry.LocalMachine.OpenSubKey(AdminRegistryPath, true);
            if (key != null)
            {
                key.DeleteValue(configKey.ToString());
            }
        }

        /// <summary>
        /// Combines the machine-wide CommonApplicationData folder with the configured company
        /// folder name, or with the built-in default when the lookup returns null.
        /// </summary>
        public override string AppSharedDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), (string)GetConfigValue(GeneralConfigKey.CompanySharedFolderName, false, false) ?? AppSettingsDefaults.GetDefaultValue(GeneralConfigKey.CompanySharedFolderName));
        /// <summary>
        /// Each layout property below calls Save on every set, so each change reaches disk
        /// immediately rather than at shutdown.
        /// </summary>
        public bool IsNavigationCollapsed
        {
            get => Wpf.Properties.Settings.Default.IsNavigationCollapsed;
            set 
            {
                Wpf.Properties.Settings.Default.IsNavigationCollapsed = value;
                Wpf.Properties.Settings.Default.Save();
            }
        }

        public double NavigationWidth
        {
            get => Wpf.Properties.Settings.Default.NavigationWidth;
            set
            {
                Wpf.Properties.Settings.Default.NavigationWidth = value;
                Wpf.Properties.Settings.Default.Save();
            }
        }

        public double CustomWindowWidth
        {
            get => Wpf.Properties.Settings.Default.CustomWindowWidth;
            set
            {
                Wpf.Properties.Settings.Default.CustomWindowWidth = value;
                Wpf.Properties.Settings.Default.Save();
            }
        }

        public double CustomWindowHeight
        {
            get => Wpf.Properties.Settings.Default.CustomWindowHeight;
            set
            {
                Wpf.Properties.Settings.Default.CustomWindowHeight = value;
                Wpf.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// These file names are fixed; no registry or Settings.Default entry changes them.
        /// </summary>
        public override string LocalStorageFileName => "ConnectionManager.dat";
        public override string AppSettingsFileName => "Settings.dat";
        public override string ApprovedSsUrlStorageFileName => "ApprovedSsUrlStorage.dat";
        public override string PublicKeyFingerprintStorageFileName => "PublicKeyFingerprintStorage.dat";
        public override string TlsValidationBypassStorageFileName => "TlsValidationBypassStorage.dat";
        /// <summary>
        /// Calls GetConfigValueInternal directly: the admin key wins, then the per-user key, since
        /// DefaultAppDataFolder takes the default branch, then the built-in default, and the result
        /// is resolved the same way as AppDataFolder.
        /// </summary>
        public override string DefaultAppDataFolder => Utills.AppSettingsUtils.ResolveAppDataFolder(GetConfigValueInternal(GeneralConfigKey.DefaultAppDataFolder, false) ?? AppSettingsDefaults.GetDefaultValue(GeneralConfigKey.DefaultAppDataFolder));

        /// <summary>
        /// This delay and TokenExpirationWarningDelay come only from Settings.Default, so no
        /// registry value, admin or per-user, affects them.
        /// </summary>
        public override int TokenExpirationDelay => Wpf.Properties.Settings.Default.TokenExpirationDelay;

        /// <summary>
        /// True unless the value is exactly "0"; an unset value (null) or other text such as "1" or
        /// "false" keeps the message shown.
        /// </summary>
        public override bool ShowDisconnectMessage => (string)GetConfigValue(GeneralConfigKey.ShowDisconnectMessage,false,false) != "0";

        public override string PreferredAuthentications => (string)GetConfigValue(GeneralConfigKey.PreferredAuthentications, false, false) ?? AppSettingsDefaults.GetDefaultValue(GeneralConfigKey.PreferredAuthentications);

        /// <summary>
        /// Reads go through the base lookup, while writes always land in the per-user registry key
        /// via SetConfigPerUserValue.
        /// </summary>
        public override string AutoReauthenticate
        {
            get => GetConfigValue(GeneralConfigKey.AutoReauthenticate,false,false);
            set => SetConfigPerUserValue(GeneralConfigKey.AutoReauthenticate, value);
        }

        public override int TokenExpirationWarningDelay => Wpf.Properties.Settings.Default.TokenExpirationWarningDelay;
        /// <summary>
        /// The lookup must return integer text: int.Parse throws ArgumentNullException on null and
        /// FormatException on text such as "10ms".
        /// </summary>
        public override int ScreenshotsQueueLimit => int.Parse((string)GetConfigValue(GeneralConfigKey.ScreenshotsQueueLimit,false,false));
        public override int SSHConnectionTimeout => int.Parse((string)GetConfigValue(GeneralConfigKey.SSHConnectionTimeout,false,false));
        /// <summary>
        /// The values below are fixed for this platform; no configuration store can change them.
        /// </summary>
        public override bool AltOrOptionAsMetaKey => true;
        public override string AboutLocalVaultUrl => "https://docs.vendor.example/online-help/local-data-vault/index.htm?";
        public override string BackupFileName => "Dratanor Connection Manager.backup.json";
        public override string AppName => "Dratanor Connection Manager";
        /// <summary>
        /// Builds a new UserSettings graph on every access, so a caller that edits the returned
        /// object does not alter the defaults the next caller gets.
        /// </summary>
        public override UserSettings DefaultUserSettings => new UserSettings
        {
            RdpSettings = new RdpSecret
            {
                AutoExpand = true,
                IsLocalClipboardEnabled = true,
                DesktopSize = DesktopSize.Responsive,
                ColorDepth = ColorDepth.Deep,
                Audio = AudioResources.PlayOnRemote,
                Port = "3389"

            },
            SshSettings = new SshSecret
            {
                CharacterSet = "Unicode (UTF-8)",
                Font = "Courier New",
                FontSize = 8,
                Port = "22",
                TerminalColors = SshTerminalColors.DefaultPreset
            },
            TabNamingSettings = new TabNamingSettings
            {
                DisplayServerNameBeforeSecretName = true,
                ReplaceLocalSecretNameWithMapped = false
            }
        };
        public override int SSUrlVerificationType => 0;
        public override bool FrequentScreenShots => false;
        public override bool UseAltSelectAppModeUi => false;
        public override IList<string> ExternalLauncherFolders => externalLauncherFolders;
        /// <summary>
        /// ApplicationMode, StorageMode, the credentials flag and the two keys further down live
        /// only in memory for the life of this object; nothing here persists them.
        /// </summary>
        public override ApplicationMode ApplicationMode { get; set; }
        public override bool IsAppInLockedMode => ApplicationMode == ApplicationMode.Locked;
        public override DataFormatType StorageMode { get; set; }
        public override int ApplicationProcessId => appProcessId;
        public override bool IsSavingCredentialsForLocalSecretsAllowed { get; set; }
        /// <summary>
        /// Has no work to do on this platform and returns an already completed task.
        /// </summary>
        public override Task ActivateApplication()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// HTTPS checking is turned off only when DisableSSHttpsCheck is exactly "1"; "0", "true"
        /// or no value at all leave it enabled.
        /// </summary>
        public override bool SSHttpsCheckEnabled
        {
            get
            {
                var sshHttpsCheck = (string)GetConfigValue(GeneralConfigKey.DisableSSHttpsCheck, false, false);
                if(!string.IsNullOrWhiteSpace(sshHttpsCheck) && sshHttpsCheck == "1")
                {
                    return false;
                }
                return true;
            }
        }
        public override bool IsMacApp => false;

        public override bool MonitorProtocolHandlerFolder => true;

        /// <summary>
        /// Any exception from RegistrySettings is swallowed and reported as null, so callers must
        /// treat null, not an empty list, as the failure case.
        /// </summary>
        public override List<string> AllowedDomains
        {
            get
            {
                try
                {
                    return RegistrySettings.GetAllowedDomains();
                }
                catch
                {
                   return null;
                }
            }
        }

        public override bool DisableCheckCertificateRevocationList => Wpf.Properties.Settings.Default.DisableCheckCertificateRevocationList;

        /// <summary>
        /// Lower-cased with the invariant culture so later comparisons ignore case; the lookup must
        /// return a string, because ToLowerInvariant is called on it directly.
        /// </summary>
        public override string AdjustableScreenshotIntervalList => ((string)GetConfigValue(GeneralConfigKey.AdjustableScreenshotIntervalList,false,false)).ToLowerInvariant();

        /// <summary>
        /// Needs integer text from the lookup; with no admin value, GetConfigValueInternal supplies
        /// Settings.Default.ScreenshotIntervalMilliseconds as text.
        /// </summary>
        public override int ScreenshotIntervalMilliseconds => int.Parse((string)GetConfigValue(GeneralConfigKey.ScreenshotIntervalMilliseconds,false,false));

        private bool TryGetApplicationSettings(string configFile, out List<Setting> settings)
        {
            settings = null;
            try
            {
                var serializer = new XmlSerializer(typeof(UserSettingsConfiguration));
                using var reader = new StreamReader(configFile);
                var userSettings = (UserSettingsConfiguration)serializer.Deserialize(reader);
                settings = userSettings.CurentUserSettings?.Settings.Setting;
                return true;
            }
            catch (Exception ex)
            {
                this.log.LogError("Application settings upgrade -> failed to parse previous application settings file", ex);
            }
            return false;
        }

        private bool TryGetConfigFile(string version, out string configFile)
        {
            configFile = null;
            try
            {
                if (string.IsNullOrEmpty(version))
                {
                    this.log.LogError("Application settings upgrade -> failed to get previous version number of application");
                    return false;
                }

                var appDataFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsCompanyFolderName));
                if (!Directory.Exists(appDataFolder))
                {
                    this.log.LogError("Application settings upgrade -> failed to find previous application data folder");
                    return false;
                }

                var appSettingsFolder = new DirectoryInfo(appDataFolder).EnumerateDirectories().OrderBy(t => t.LastWriteTime).Where(n=>n.Name.StartsWith(AppFolderNameStartWith)).LastOrDefault()?.FullName;
                if (string.IsNullOrEmpty(appSettingsFolder))
                {
                    this.log.LogError("Application settings upgrade -> failed to find previous application settings folder");
                    return false;
                }

                // .NET Classic can have three part versioning, but .NET Core not, it requires four-part
                if (version.Split(new []{'.'}).Length == 3)
                {
                    version += ".0";
                }

                var requiredVersionConfigFolder = Path.Combine(appSettingsFolder, version);
                if (!Directory.Exists(requiredVersionConfigFolder))
                {
                    this.log.LogError("Application settings upgrade -> failed to find previous application settings folder for required version " + version);
                    return false;
                }

                configFile = Path.Combine(requiredVersionConfigFolder, "user.config");
                if (!File.Exists(configFile))
                {
                    this.log.LogError("Application settings upgrade -> failed to find previous application settings file");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.log.LogError("Application settings upgrade -> failed to find application settings file", ex);
            }
            return false;
        }

        /// <summary>
        /// Precedence: a non-blank admin value wins unless perUserOnly is true; then
        /// AutoReauthenticate, ScreenshotIntervalMilliseconds and AppDataFolder come from
        /// Settings.Default, and every other key comes from the per-user registry. Example:
        /// ScreenshotIntervalMilliseconds with no admin value and a stored 5000 returns "5000".
        /// </summary>
        protected override string GetConfigValueInternal(GeneralConfigKey configKey, bool perUserOnly = false)
        {
            try
            {
                if(!perUserOnly)
                {
                    var adminValue = ReadRegistryValue(Registry.LocalMachine, AdminRegistryPath, configKey);
                    if (!string.IsNullOrWhiteSpace(adminValue))
                    {
                        return adminValue;
                    }
                }
                
                switch (configKey)
                {
                    case GeneralConfigKey.AutoReauthenticate:
                        return Wpf.Properties.Settings.Default.AutoReauthenticate;
                    case GeneralConfigKey.ScreenshotIntervalMilliseconds:
                        return Wpf.Properties.Settings.Default.ScreenshotIntervalMilliseconds.ToString();
                    case GeneralConfigKey.AppDataFolder:
                        return Wpf.Properties.Settings.Default.AppDataFolder;
                    default:
                        return ReadRegistryValue(Registry.CurrentUser, CurrentUserRegistryPath, configKey);
                }
            }
            catch (Exception e)
            {
                // Registry failures such as denied access are logged and returned as null, the
                // same result as a missing value, so callers cannot tell the two apart.
                log.LogError($"Error reading registry for {configKey}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Reads only the per-user key. The return value tells whether a value was found; result
        /// stays default(T) when T's converter cannot convert from the value's type, so a true
        /// return does not by itself mean result was set.
        /// </summary>
        public bool GetConfigValue<T>(WindowsConfigKey configKey, out T result)
        {
            result = default;
            var value  = GetConfigValue(configKey, true);
            if (value != null)
            {
                var typeConverter = TypeDescriptor.GetConverter(typeof(T));
                if (typeConverter != null)
                {
                    if (typeConverter.CanConvertFrom(value.GetType()))
                    {
                        result = (T)typeConverter.ConvertFrom(value);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same admin-then-user order as GetConfigValueInternal, but every WindowsConfigKey comes
        /// from the registry, with no Settings.Default fallback.
        /// </summary>
        public string GetConfigValue(WindowsConfigKey configKey, bool perUserOnly = false)
        {
            try
            {
                if (!perUserOnly)
                {
                    var adminValue = ReadRegistryValue(Registry.LocalMachine, AdminRegistryPath, configKey);
                    if (!string.IsNullOrWhiteSpace(adminValue))
                    {
                        return adminValue;
                    }
                }

                return ReadRegistryValue(Registry.CurrentUser, CurrentUserRegistryPath, configKey);
            }
            catch (Exception e)
            {
                log.LogError($"Error reading registry for {configKey}: {e.Message}");
                return null;
            }
        }


        /// <summary>
        /// Opens the key read-only and returns the value as text, so a DWORD 1 comes back as "1"; a
        /// missing key, a missing value or blank text all give null, which lets callers'
        /// IsNullOrWhiteSpace checks move on to the next store.
        /// </summary>
        private string ReadRegistryValue(RegistryKey rootKey, string subKey, GeneralConfigKey configKey)
        {
            using var key = rootKey.OpenSubKey(subKey);
            if (key != null)
            {
                var value = key.GetValue(configKey.ToString());
                if (value != null)
                {
                    var str = value.ToString();
                    return string.IsNullOrWhiteSpace(str) ? null : str;
                }
                log.LogDebug(@"No such configKey - " + configKey);
            }
            else
                log.LogDebug("No such subKey - " + subKey);

            return null;
        }
        
        /// <summary>
        /// Same lookup as the GeneralConfigKey overload, without the debug logging.
        /// </summary>
        private string ReadRegistryValue(RegistryKey rootKey, string subKey, WindowsConfigKey configKey)
        {
            using var key = rootKey.OpenSubKey(subKey);
            if (key != null)
            {
                var value = key.GetValue(configKey.ToString());
                if (value != null)
                {
                    var str = value.ToString();
                    return string.IsNullOrWhiteSpace(str) ? null : str;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads only the machine-wide key, with no per-user or Settings.Default fallback, so it
        /// reports just what an administrator set.
        /// </summary>
        public override string GetAdminConfigValue(GeneralConfigKey configKey)
        {
            try
            {
                return ReadRegistryValue(Registry.LocalMachine, AdminRegistryPath, configKey);    
            }
            catch (Exception e)
            {
                log.LogError($"Error reading admin registry for {configKey}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the user key or creates it if missing, and the value is always stored
        /// as REG_SZ, so numbers round-trip as text; a null value or any registry error is logged
        /// and gives false.
        /// </summary>
        public override bool SetConfigPerUserValue(GeneralConfigKey configKey, string value)
        { 
            try
            {
                using var key = Registry.CurrentUser.CreateSubKey(CurrentUserRegistryPath);
                if (key != null)
                {
                    key.SetValue(configKey.ToString(), value, RegistryValueKind.String);
                    log.LogDebug("UserConfig registry key " + configKey + " written successfully.");
                    return true;
                }
            }
            catch (Exception e)
            {
                log.LogError("Error writing config key " + configKey + ", " + e.Message);
            }

            return false;
        }

        public override PasswordDerivedKey LocalStorageKey { get ; set; }
        public override PasswordDerivedKey OfflineCacheKey { get; set; }

        /// <summary>
        /// Backup options come only from Settings.Default and have no setter here.
        /// </summary>
        public override bool SettingsAutoBackup => Wpf.Properties.Settings.Default.SettingsAutoBackup;
        public override string SettingsAutoBackupInterval => Wpf.Properties.Settings.Default.SettingsAutoBackupInterval;

        /// <summary>
        /// Saved immediately on set, like the layout properties.
        /// </summary>
        public override bool DoNotShowWebBrowserError
        {
            get => Wpf.Properties.Settings.Default.DoNotShowWebBrowserError;
            set
            { 
                Wpf.Properties.Settings.Default.DoNotShowWebBrowserError = value; 
                Wpf.Properties.Settings.Default.Save();
            }
        }
    }
}
