// REST models of the Secret Server API that the generated models of this folder name and nobody holds.
// Written in the generated shape (a field update is dirty + value, a view field holds its value); nothing reads them.
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public class UpdateFieldValueOfBoolean
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Value { get; set; }
    }

    public class UpdateFieldValueOfString
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    public class UpdateFieldValueOfInt32
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Value { get; set; }
    }

    public class UpdateFieldValueOfOptionalInt32
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Value { get; set; }
    }

    public class UpdateFieldValueOfOptionalBoolean
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Value { get; set; }
    }

    public class UpdateFieldValueOfStringOf
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<string> Value { get; set; }
    }

    public class UpdateFieldValueOfInt32Of
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<int> Value { get; set; }
    }

    public class UpdateFieldValueOfPersonalFolderNameOptionType
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public PersonalFolderNameOptionType? Value { get; set; }
    }

    public class UpdateFieldValueOfOptionalForceSecretApprovalType
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ForceSecretApprovalType? Value { get; set; }
    }

    public class UpdateFieldValueOfDefaultSecretPermissionsType
    {
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DefaultSecretPermissionsType? Value { get; set; }
    }

    public class ViewFieldValueOfOptionalInt32
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Value { get; set; }
    }

    public class ViewFieldValueOfBoolean
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Value { get; set; }
    }

    public class ViewFieldValueOfString
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Value { get; set; }
    }

    public class ViewFieldValueOfSecretDetailHeartbeatStatus
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public SecretDetailHeartbeatStatus? Value { get; set; }
    }

    public class ViewFieldValueOfOptionalScheduleMonthlyType
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ScheduleMonthlyType? Value { get; set; }
    }

    public class ViewFieldValueOfOptionalScheduleMonthlyDayOrderType
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ScheduleMonthlyDayOrderType? Value { get; set; }
    }

    public class ViewFieldValueOfOptionalDateTime
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? Value { get; set; }
    }

    public class ViewFieldValueOfDateTime
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? Value { get; set; }
    }

    public class ViewFieldValueOfLicenseModelOf
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<LicenseModel> Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationUserInterfaceModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationUserInterfaceModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationUserExperienceModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationUserExperienceModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationTicketSystemModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationTicketSystemModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationSshCommandExportModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationSshCommandExportModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationSessionRecordingModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationSessionRecordingModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationSecurityModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationSecurityModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationSamlModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationSamlModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationProtocolHandlerSettingsModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationProtocolHandlerSettingsModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationPermissionOptionsModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationPermissionOptionsModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationLoginModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationLoginModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationLocalUserPasswordsModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationLocalUserPasswordsModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationLauncherSettingsModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationLauncherSettingsModel Value { get; set; }
    }

    public class ViewFieldValueOfConfigurationFoldersModel
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationFoldersModel Value { get; set; }
    }

    public class ConfigurationUserInterfaceModel
    {
    }

    public class ConfigurationUserExperienceModel
    {
    }

    public class WorkflowTemplate
    {
    }

    public class TicketSystemPatchModel
    {
    }

    public class SecretPolicyModel
    {
    }

    public class SecretPolicyItemUpdateModel
    {
    }

    public class SecretDetailLauncher
    {
    }

    public class SecretDetailHookParameterViewModel
    {
    }

    public class EventPipelineViewModel
    {
    }

    public class ConfigurationSamlIdentityProviderModel
    {
    }

    public class Sort
    {
        [JsonProperty("direction", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("priority", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Priority { get; set; }
    }

    public class OptionalDateTimeOffset
    {
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTimeOffset? Value { get; set; }
    }

    public class DictionaryOfStringAndString : System.Collections.Generic.Dictionary<string, string>
    {
    }

    public interface ICategorizedListItemValue
    {
        string Category { get; }

        string Value { get; }
    }

    public enum SecretAccessRequired
    {
        None,
        RequiresCheckout,
        RequiresApproval,
        RequiresComment,
        RequiresDoubleLockPassword,
        RequiresCheckoutAndComment,
        RequiresMfaChallenge,
        DoubleLockNoAccess
    }

    public enum YesNoPreferenceOption
    {
    }

    public enum MachineNameResolutionType
    {
    }

    public enum SettingType
    {
    }

    public enum SecretDetailApprovalType
    {
    }

    public enum ApplicationKeyStatus
    {
    }

    public enum TicketSystemTypes
    {
    }

    public enum SyslogCefTimeZoneType
    {
    }

    public enum SyslogCefProtocolType
    {
    }

    public enum SshRunLauncherType
    {
    }

    public enum SshCommandMenuActions
    {
    }

    public enum Severity
    {
    }

    public enum SessionActions
    {
    }

    public enum SecretPolicyValueType
    {
    }

    public enum SecretFieldType
    {
    }

    public enum SecretFieldListType
    {
    }

    public enum SecretDetailExpirationUpdateType
    {
    }

    public enum SecretDetailExpirationType
    {
    }

    public enum SecretDetailActionType
    {
    }

    public enum ScheduleChangeType
    {
    }

    public enum ReportFormat
    {
    }

    public enum ProxyClientType
    {
    }

    public enum PolicyApplyType
    {
    }

    public enum PersonalFolderNameOptionType
    {
    }

    public enum PasswordChangeResult
    {
    }

    public enum DefaultSecretPermissionsType
    {
    }

    public enum CommandRestrictionType
    {
    }

    public enum CommandPermissionType
    {
    }

    public enum LauncherDeploymentType
    {
    }

    public enum ForceSecretApprovalType
    {
    }

    public enum SecretDetailHeartbeatStatus
    {
    }

    public enum ScheduleMonthlyType
    {
    }

    public enum ScheduleMonthlyDayOrderType
    {
    }
}
