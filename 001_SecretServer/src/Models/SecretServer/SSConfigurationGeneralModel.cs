
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Root model for Secret Server configuration
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationGeneralModel 
    {
        
        public ConfigurationGeneralModel()
        {
        }
        
        /// <summary>
        /// Basic application settings for Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("applicationSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationApplicationSettingsModel ApplicationSettings { get; set; }
        
        /// <summary>
        /// SMTP settings for Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("email", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationEmailModel Email { get; set; }
        
        /// <summary>
        /// Folders configuration.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("folders", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationFoldersModel Folders { get; set; }
        
        /// <summary>
        /// Options related to the Launcher application.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("launcherSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLauncherSettingsModel LauncherSettings { get; set; }
        
        /// <summary>
        /// Local User Password settings for Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("localUserPasswords", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLocalUserPasswordsModel LocalUserPasswords { get; set; }
        
        /// <summary>
        /// Advanced options related to secret permissions and sharing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("permissionOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationPermissionOptionsModel PermissionOptions { get; set; }
        
        /// <summary>
        /// Options related to protocol handlers.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocolHandlerSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationProtocolHandlerSettingsModel ProtocolHandlerSettings { get; set; }
        
        /// <summary>
        /// Miscellaneous user experience settings, including item visibility and permissions.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userExperience", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationUserExperienceModel UserExperience { get; set; }
        
        /// <summary>
        /// General settings related to the user interface.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("userInterface", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationUserInterfaceModel UserInterface { get; set; }
    }
    
    /// <summary>
    /// Basic application settings for Secret Server (SS).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationApplicationSettingsModel 
    {
        
        public ConfigurationApplicationSettingsModel()
        {
        }
        
        /// <summary>
        /// Specifies whether SS should allow the application to send usage frequency and type of content.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("allowSendTelemetry", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowSendTelemetry { get; set; }
        
        
        [Newtonsoft.Json.JsonProperty("allowSoftwareUpdateChecks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowSoftwareUpdateChecks { get; set; }
        
        /// <summary>
        /// Specifies whether SS should allow The Platform API (TPA) to refresh tokens.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("apiRefreshTokensEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ApiRefreshTokensEnabled { get; set; }
        
        /// <summary>
        /// The number of days before TPA sessions will time out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("apiSessionTimeoutDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ApiSessionTimeoutDays { get; set; }
        
        /// <summary>
        /// The number of hours before TPA sessions will time out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("apiSessionTimeoutHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ApiSessionTimeoutHours { get; set; }
        
        /// <summary>
        /// The number of minutes before TPA sessions will time out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("apiSessionTimeoutMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ApiSessionTimeoutMinutes { get; set; }
        
        /// <summary>
        /// Specifies whether SS should prevent TPA sessions from timing out.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("apiSessionTimeoutUnlimited", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ApiSessionTimeoutUnlimited { get; set; }
        
        /// <summary>
        /// Specifies whether the user has the option to opt-in to early adopter changes.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("configurationEarlyAdopterEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ConfigurationEarlyAdopterEnabled { get; set; }
        
        /// <summary>
        /// The custom URL for Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("customUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CustomUrl { get; set; }
        
        /// <summary>
        /// Specifies whether SS should show a banner prompt to display administrators prior to and during application downtime.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("displayDowntimeMessageToAdminsOnly", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? DisplayDowntimeMessageToAdminsOnly { get; set; }
        
        /// <summary>
        /// Specifies whether SS should support the CredSSP protocol.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableCredSsp", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableCredSsp { get; set; }
        
        /// <summary>
        /// Specifies whether SS should log activity to and end point device via syslog.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableSyslogCefLogging", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableSyslogCefLogging { get; set; }
        
        /// <summary>
        /// Specifies whether SS should allow client applications to connect through the web services via SOAP.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableWebServices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableWebServices { get; set; }
        
        /// <summary>
        /// The maximum number of refreshes allowed with a cached web session.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maximumTokenRefreshesAllowed", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaximumTokenRefreshesAllowed { get; set; }
        
        /// <summary>
        /// The maximum amount of characters of a secret that are logged when a secret is retrieved (both with a limit of 200 and without).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("maxSecretLogLength", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MaxSecretLogLength { get; set; }
        
        /// <summary>
        /// The number of days in which the mobile application will be available to access secrets in the event that it is offline for whatever reason.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mobileMaxOfflineDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MobileMaxOfflineDays { get; set; }
        
        /// <summary>
        /// The number of hours in which the mobile application will be available to access secrets in the event that it is offline for whatever reason.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("mobileMaxOfflineHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MobileMaxOfflineHours { get; set; }
        
        /// <summary>
        /// Specifies whether SS should prevent the application from sleeping.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("preventApplicationFromSleeping", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PreventApplicationFromSleeping { get; set; }
        
        /// <summary>
        /// Specifies whether direct authentication to The Platform API (TPA) is enabled for Single Sign-On (SSO) users.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("preventDirectApiAuthentication", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PreventDirectApiAuthentication { get; set; }
        
        /// <summary>
        /// The ID of the Secret Server (SS) that triggered the syslog log event logging.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syslogCefLogSite", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SyslogCefLogSite { get; set; }
        
        /// <summary>
        /// The port number used for a syslog entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syslogCefPort", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SyslogCefPort { get; set; }
        
        /// <summary>
        /// The IP protocol used for a syslog entry.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syslogCefProtocol", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SyslogCefProtocol { get; set; }
        
        /// <summary>
        /// The IP address or hostname of the syslog server.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syslogCefServer", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SyslogCefServer { get; set; }
        
        /// <summary>
        /// The standard three-letter abbreviation for the time zone of which the syslog is located.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("syslogCefTimeZone", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SyslogCefTimeZone { get; set; }
        
        /// <summary>
        /// The installation path of the TMS secret provider.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("tmsInstallationPath", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TmsInstallationPath { get; set; }
        
        /// <summary>
        /// The WinRM endpoint type for Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("winRmEndpointUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string WinRmEndpointUrl { get; set; }
        
        /// <summary>
        /// Specifies whether SS should log activity to the syslog server via the event log.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("writeSyslogToEventLog", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? WriteSyslogToEventLog { get; set; }
    }
    
    /// <summary>
    /// SMTP settings for Secret Server (SS).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationEmailModel 
    {
        
        public ConfigurationEmailModel()
        {
        }
        
        [Newtonsoft.Json.JsonProperty("fromEmailAddress", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FromEmailAddress { get; set; }
        
        [Newtonsoft.Json.JsonProperty("sendLegacyEmails", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SendLegacyEmails { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpCheckCertificateRevocation", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SmtpCheckCertificateRevocation { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpDomain", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SmtpDomain { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SmtpPassword { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpPort", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SmtpPort { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpServer", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SmtpServer { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpUseCredentials", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SmtpUseCredentials { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpUseImplicitSSL", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SmtpUseImplicitSSL { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpUserName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SmtpUserName { get; set; }
        
        [Newtonsoft.Json.JsonProperty("smtpUseSSL", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SmtpUseSSL { get; set; }
    }
    
    /// <summary>
    /// Folders configuration.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationFoldersModel 
    {
        
        public ConfigurationFoldersModel()
        {
        }
        
        /// <summary>
        /// Specifies whether to enable personal folders.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enablePersonalFolders", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnablePersonalFolders { get; set; }
        
        /// <summary>
        /// Folder name displayed on the personal folder node in Secret Server (SS).
        /// </summary>
        [Newtonsoft.Json.JsonProperty("personalFolderName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PersonalFolderName { get; set; }
        
        /// <summary>
        /// Option that specifies whether to use the username in folder names.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonProperty("personalFolderNameOption", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PersonalFolderNameOptionType? PersonalFolderNameOption { get; set; }
        
        /// <summary>
        /// Warning message that identifies personal data entered in personal folders.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("personalFolderWarning", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PersonalFolderWarning { get; set; }
        
        /// <summary>
        /// Specifies whether to require users to have view permissions to secrets in the folder.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("requireViewFolderPermission", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? RequireViewFolderPermission { get; set; }
        
        /// <summary>
        /// Specifies whether the warning message should be shown.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("showPersonalFolderWarning", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ShowPersonalFolderWarning { get; set; }
    }
    
    /// <summary>
    /// Options related to the Launcher application.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationLauncherSettingsModel 
    {
        
        public ConfigurationLauncherSettingsModel()
        {
        }
        
        /// <summary>
        /// Specifies whether the secret should be checked-in when closing the last remote session with the Launcher application.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("checkInSecretOnLastLauncherClose", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? CheckInSecretOnLastLauncherClose { get; set; }
        
        /// <summary>
        /// Specifies whether to close the Launcher application automatically when a secret is checked-in.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("closeLauncherOnCheckInSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? CloseLauncherOnCheckInSecret { get; set; }
        
        /// <summary>
        /// Specifies whether to allow users to download from the Launcher application domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableDomainDownload", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableDomainDownload { get; set; }
        
        /// <summary>
        /// Specifies whether to allow users to upload to the Launcher application domain.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableDomainUpload", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableDomainUpload { get; set; }
        
        /// <summary>
        /// Specifies whether the Launcher application is enabled for use.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableLauncher", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableLauncher { get; set; }
        
        /// <summary>
        /// Specifies whether the Launcher application should be updated automatically when Secret Server (SS) is updated.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableLauncherAutoUpdate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableLauncherAutoUpdate { get; set; }
        
        /// <summary>
        /// Specifies whether web parsing is enabled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableWebParsing", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableWebParsing { get; set; }
        
        /// <summary>
        /// The default deployment type for the Launcher application.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("launcherDeploymentType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LauncherDeploymentType { get; set; }
        
        /// <summary>
        /// Specifies whether to send URLs to the Launcher application.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("sendSecretUrlToLauncher", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? SendSecretUrlToLauncher { get; set; }
    }
    
    /// <summary>
    /// Local User Password settings for Secret Server (SS).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationLocalUserPasswordsModel 
    {
        
        public ConfigurationLocalUserPasswordsModel()
        {
        }
        
        /// <summary>
        /// If checked, Secret Server will generate a new Local User Password and email it to the user.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("allowUsersToResetForgottenPasswords", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowUsersToResetForgottenPasswords { get; set; }
        
        [Newtonsoft.Json.JsonProperty("enableLocalUserPasswordExpiration", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableLocalUserPasswordExpiration { get; set; }
        
        /// <summary>
        /// Specifies whether minimum password age is enabled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableMinimumPasswordAge", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableMinimumPasswordAge { get; set; }
        
        /// <summary>
        /// Specifies whether password history is enabled.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enablePasswordHistory", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnablePasswordHistory { get; set; }
        
        [Newtonsoft.Json.JsonProperty("localUserPasswordExpirationDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? LocalUserPasswordExpirationDays { get; set; }
        
        [Newtonsoft.Json.JsonProperty("localUserPasswordExpirationHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? LocalUserPasswordExpirationHours { get; set; }
        
        [Newtonsoft.Json.JsonProperty("localUserPasswordExpirationMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? LocalUserPasswordExpirationMinutes { get; set; }
        
        /// <summary>
        /// Minimum age for passwords in days. Users must change their previous password before using a new password.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimumPasswordAgeDays", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MinimumPasswordAgeDays { get; set; }
        
        /// <summary>
        /// Minimum age for passwords in hours. Users must change their previous password before using a new password.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimumPasswordAgeHours", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MinimumPasswordAgeHours { get; set; }
        
        /// <summary>
        /// Minimum age for passwords in minutes. Users must change their previous password before using a new password.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("minimumPasswordAgeMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? MinimumPasswordAgeMinutes { get; set; }
        
        /// <summary>
        /// Number of previous user passwords to store. (Limit = 0-20)
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordHistoryItems", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? PasswordHistoryItems { get; set; }
        
        /// <summary>
        /// Minimum local user password length.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordMinimumLength", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? PasswordMinimumLength { get; set; }
        
        /// <summary>
        /// Specifies whether to require one or more lowercase character in passwords.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordRequireLowercase", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PasswordRequireLowercase { get; set; }
        
        /// <summary>
        /// Specifies whether to require one or more numerical character in passwords.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordRequireNumbers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PasswordRequireNumbers { get; set; }
        
        /// <summary>
        /// Specifies whether to require one or more symbol characters in passwords.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordRequireSymbols", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PasswordRequireSymbols { get; set; }
        
        /// <summary>
        /// Specifies whether to require one or more uppercase character in passwords.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("passwordRequireUppercase", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? PasswordRequireUppercase { get; set; }
    }
    
    /// <summary>
    /// Advanced options related to secret permissions and sharing.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationPermissionOptionsModel 
    {
        
        public ConfigurationPermissionOptionsModel()
        {
        }
        
        /// <summary>
        /// Specifies whether duplicate secret names are allowed.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("allowDuplicateSecretNames", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowDuplicateSecretNames { get; set; }
        
        /// <summary>
        /// Specifies whether users with the View permission can retrieve the auto-change next password.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("allowViewUserToRetrieveAutoChangeNextPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowViewUserToRetrieveAutoChangeNextPassword { get; set; }
        
        /// <summary>
        /// The default secret permission options set for the user.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("defaultSecretPermissions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public DefaultSecretPermissionsType? DefaultSecretPermissions { get; set; }
        
        /// <summary>
        /// Specifies whether to allow approving requests from email.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("enableApprovalFromEmail", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableApprovalFromEmail { get; set; }
        
        /// <summary>
        /// Specifies whether to force users to request for approval before accessing secrets.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("forceSecretApproval", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ForceSecretApproval { get; set; }
    }
    
    /// <summary>
    /// Options related to protocol handlers.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationProtocolHandlerSettingsModel 
    {
        
        public ConfigurationProtocolHandlerSettingsModel()
        {
        }
        
        /// <summary>
        /// Restrict the domains that can be imported from a URL or UNC path in a Protocol Handler Installer
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocolHandlerInstallTimeAllowedDomains", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ProtocolHandlerInstallTimeAllowedDomains { get; set; }
        
        /// <summary>
        /// Prevents the Protocol Handler &amp; Browser Extension from checking for updates on demand
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocolHandlerInstallTimeDisableAutoUpdate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ProtocolHandlerInstallTimeDisableAutoUpdate { get; set; }
        
        /// <summary>
        /// Prevents users from managing their Protocol Handler &amp; Browser Extenstion Settings
        /// </summary>
        [Newtonsoft.Json.JsonProperty("protocolHandlerInstallTimeSettingsEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ProtocolHandlerInstallTimeSettingsEnabled { get; set; }
    }
}
