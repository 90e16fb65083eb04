using System;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretServerSettingsImportCapabilityModel
    {
        public SecretServerSettingsImportCapabilityModel()
        {
        }

        [JsonProperty("advancedSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationAdvancedModelOf AdvancedSettings { get; set; }

        [JsonProperty("applicationSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationApplicationSettingsModel ApplicationSettings { get; set; }

        [JsonProperty("configurationVersion", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ConfigurationVersion { get; set; }

        [JsonProperty("email", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationEmailModel Email { get; set; }

        [JsonProperty("externalInstanceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? ExternalInstanceId { get; set; }

        [JsonProperty("folderSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationFoldersModel FolderSettings { get; set; }

        [JsonProperty("launcherSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationLauncherSettingsModel LauncherSettings { get; set; }

        [JsonProperty("licenses", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfLicenseModelOf Licenses { get; set; }

        [JsonProperty("localUserPasswords", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationLocalUserPasswordsModel LocalUserPasswords { get; set; }

        [JsonProperty("login", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationLoginModel Login { get; set; }

        [JsonProperty("permissionOptions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationPermissionOptionsModel PermissionOptions { get; set; }

        [JsonProperty("protocolHandlerSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationProtocolHandlerSettingsModel ProtocolHandlerSettings { get; set; }

        [JsonProperty("saml", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationSamlModel Saml { get; set; }

        [JsonProperty("security", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationSecurityModel Security { get; set; }

        [JsonProperty("sessionRecording", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationSessionRecordingModel SessionRecording { get; set; }

        [JsonProperty("sshCommands", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationSshCommandExportModel SshCommands { get; set; }

        [JsonProperty("ticketSystem", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationTicketSystemModel TicketSystem { get; set; }

        [JsonProperty("userExperience", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationUserExperienceModel UserExperience { get; set; }

        [JsonProperty("userInterface", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfConfigurationUserInterfaceModel UserInterface { get; set; }
    }
}
