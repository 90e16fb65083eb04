// User settings of the program (the settings code reads and writes through Settings.Default),
// in the form the Visual Studio settings designer generates from Settings.settings.
namespace Dratanor.ConnectionManager.Wpf.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AppDataFolder
        {
            get { return ((string)(this["AppDataFolder"])); }
            set { this["AppDataFolder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoReauthenticate
        {
            get { return ((string)(this["AutoReauthenticate"])); }
            set { this["AutoReauthenticate"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ColumnSettings
        {
            get { return ((string)(this["ColumnSettings"])); }
            set { this["ColumnSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CustomWindowHeight
        {
            get { return ((double)(this["CustomWindowHeight"])); }
            set { this["CustomWindowHeight"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double CustomWindowWidth
        {
            get { return ((double)(this["CustomWindowWidth"])); }
            set { this["CustomWindowWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DisableCheckCertificateRevocationList
        {
            get { return ((bool)(this["DisableCheckCertificateRevocationList"])); }
            set { this["DisableCheckCertificateRevocationList"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool DoNotShowWebBrowserError
        {
            get { return ((bool)(this["DoNotShowWebBrowserError"])); }
            set { this["DoNotShowWebBrowserError"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsNavigationCollapsed
        {
            get { return ((bool)(this["IsNavigationCollapsed"])); }
            set { this["IsNavigationCollapsed"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsWindowMaximized
        {
            get { return ((bool)(this["IsWindowMaximized"])); }
            set { this["IsWindowMaximized"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("230")]
        public double NavigationWidth
        {
            get { return ((double)(this["NavigationWidth"])); }
            set { this["NavigationWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string NeedUpgrade
        {
            get { return ((string)(this["NeedUpgrade"])); }
            set { this["NeedUpgrade"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double PropertiesPanelWidth
        {
            get { return ((double)(this["PropertiesPanelWidth"])); }
            set { this["PropertiesPanelWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int ScreenshotIntervalMilliseconds
        {
            get { return ((int)(this["ScreenshotIntervalMilliseconds"])); }
            set { this["ScreenshotIntervalMilliseconds"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SettingsAutoBackup
        {
            get { return ((bool)(this["SettingsAutoBackup"])); }
            set { this["SettingsAutoBackup"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("7")]
        public string SettingsAutoBackupInterval
        {
            get { return ((string)(this["SettingsAutoBackupInterval"])); }
            set { this["SettingsAutoBackupInterval"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ANSI")]
        public string SshFunctionKeysMode
        {
            get { return ((string)(this["SshFunctionKeysMode"])); }
            set { this["SshFunctionKeysMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int TokenExpirationDelay
        {
            get { return ((int)(this["TokenExpirationDelay"])); }
            set { this["TokenExpirationDelay"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int TokenExpirationWarningDelay
        {
            get { return ((int)(this["TokenExpirationWarningDelay"])); }
            set { this["TokenExpirationWarningDelay"] = value; }
        }
    }
}
