namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailRpcModel
    {
        public SecretDetailRpcModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("autoChangeEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AutoChangeEnabled { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("autoChangeSchedule", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SecretDetailScheduleModel AutoChangeSchedule { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("canEnterNextPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? CanEnterNextPassword { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("expireText", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ExpireText { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("hasNextPassphrase", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HasNextPassphrase { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("hasNextPassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HasNextPassword { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("hasNextPrivateKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HasNextPrivateKey { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("isValidForSshKeyRpc", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? IsValidForSshKeyRpc { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("passwordStatus", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SecretDetailPasswordStatus PasswordStatus { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("passwordTypeId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? PasswordTypeId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("passwordTypeName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PasswordTypeName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("passwordTypeWebScriptId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? PasswordTypeWebScriptId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("privilegedAccountSecretId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? PrivilegedAccountSecretId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("privilegedAccountSecretName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PrivilegedAccountSecretName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("resetSecrets", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SecretDetailRpcSecrets> ResetSecrets { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailScheduleModel
    {
        public SecretDetailScheduleModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("changeEveryMonths", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ChangeEveryMonths { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("changeEveryMonthsDayNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? ChangeEveryMonthsDayNumber { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("changeEveryMonthsInstance", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ChangeEveryMonthsInstance { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("changeEveryMonthsInstanceTarget", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ChangeEveryMonthsInstanceTarget { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("days", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Days { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("friday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Friday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("monday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Monday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("monthScheduleType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MonthScheduleType { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("numberMonthlyDay", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? NumberMonthlyDay { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("onlyChangeIfExpired", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? OnlyChangeIfExpired { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("saturday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Saturday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("scheduleType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ScheduleType { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("startingOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? StartingOn { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sunday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Sunday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("thursday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Thursday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("tuesday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Tuesday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("wednesday", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Wednesday { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("weeks", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Weeks { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailPasswordStatus
    {
        public SecretDetailPasswordStatus()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("failedAttempts", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? FailedAttempts { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("lastRpcDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? LastRpcDate { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("nextRpcDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.DateTime? NextRpcDate { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("rpcMessage", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string RpcMessage { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonPropertyAttribute("status", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PasswordChangeResult? Status { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailRpcSecrets
    {
        public SecretDetailRpcSecrets()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("folderName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FolderName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("order", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? Order { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("secretId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SecretId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("secretName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SecretName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("secretTemplateName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SecretTemplateName { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailUpdateSecurityApprovalArgs
    {
        public SecretDetailUpdateSecurityApprovalArgs()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("data", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SecretDetailSecurityApprovalUpdateModel Data { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailSecurityApprovalUpdateModel
    {
        public SecretDetailSecurityApprovalUpdateModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("approvers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32Of Approvers { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("requireApprovalType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalSecretDetailApprovalType RequireApprovalType { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("workflowTemplateId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfInt32 WorkflowTemplateId { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateFieldValueOfOptionalSecretDetailApprovalType
    {
        public UpdateFieldValueOfOptionalSecretDetailApprovalType()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("dirty", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("value", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailUpdateExpirationArgs
    {
        public SecretDetailUpdateExpirationArgs()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("data", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SecretDetailExpirationUpdateModel Data { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailExpirationUpdateModel
    {
        public SecretDetailExpirationUpdateModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("expirationDate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalDateTime ExpirationDate { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("expirationDayInterval", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32 ExpirationDayInterval { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("expirationType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public UpdateFieldValueOfSecretDetailExpirationUpdateType ExpirationType { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateFieldValueOfSecretDetailExpirationUpdateType
    {
        public UpdateFieldValueOfSecretDetailExpirationUpdateType()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("dirty", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("value", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SecretDetailExpirationUpdateType? Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretServerSettingsModel
    {
        public SecretServerSettingsModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("advancedSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ConfigurationAdvancedModel> AdvancedSettings { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("applicationSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationApplicationSettingsModel ApplicationSettings { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("configurationVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ConfigurationVersion { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("email", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationEmailModel Email { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("externalInstanceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? ExternalInstanceId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("folderSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationFoldersModel FolderSettings { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("launcherSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLauncherSettingsModel LauncherSettings { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("licenses", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<LicenseModel> Licenses { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("localUserPasswords", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLocalUserPasswordsModel LocalUserPasswords { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("login", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationLoginModel Login { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("permissionOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationPermissionOptionsModel PermissionOptions { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("protocolHandlerSettings", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationProtocolHandlerSettingsModel ProtocolHandlerSettings { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("saml", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationSamlModel Saml { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("security", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationSecurityModel Security { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sessionRecording", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationSessionRecordingModel SessionRecording { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommands", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationSshCommandExportModel SshCommands { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("ticketSystem", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationTicketSystemModel TicketSystem { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("userExperience", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationUserExperienceModel UserExperience { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("userInterface", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationUserInterfaceModel UserInterface { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationAdvancedModel
    {
        public ConfigurationAdvancedModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("advancedSettingId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? AdvancedSettingId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("settingName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SettingName { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("value", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class LicenseModel
    {
        public LicenseModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("licenseKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LicenseKey { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("licenseName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LicenseName { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationSshCommandExportModel
    {
        public ConfigurationSshCommandExportModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandBlocklists", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandBlocklistModel> SshCommandBlocklists { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandMenuMaps", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ConfigurationSshCommandMenuMapModel> SshCommandMenuMaps { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandMenus", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ConfigurationSshCommandMenuModel> SshCommandMenus { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommands", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandModel> SshCommands { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandBlocklistModel
    {
        public SshCommandBlocklistModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("active", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? Active { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("description", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandBlocklistId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SshCommandBlocklistId { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommands", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SshCommandModel> SshCommands { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshCommandModel
    {
        public SshCommandModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("command", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Command { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonPropertyAttribute("commandPermissionType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CommandPermissionType? CommandPermissionType { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sortOrder", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandGuid", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SshCommandGuid { get; set; }

        [Newtonsoft.Json.JsonPropertyAttribute("sshCommandId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? SshCommandId { get; set; }
    }
}
