using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Represents the form values in the Admin->Configuration->Protocol Handler page.  Also, do not need to send all the settings, just the ones that we are changing.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationProtocolHandlerSettingsPatchModel
    {
        public ConfigurationProtocolHandlerSettingsPatchModel()
        {
        }
        
        /// <summary>
        /// Enter the allowed domains for Protocol handler host validation. Enter the domains separated by a comma (for example - acme.com, web.acme.com)
        /// <br/><br/> Property Name: ProtocolHandlerInstallTimeAllowedDomains
        /// <br/><br/>Database Column Length: 255
        /// <br/>Database Column Name: ProtocolHandlerInstallTimeAllowedDomains
        /// <br/>Database Column Property: Site.ProtocolHandlerInstallTimeAllowedDomains
        /// <br/> System Setting Name: ProtocolHandlerInstallTimeAllowedDomains
        /// <br/>System Setting Property Owner: ProtocolHandlerInstallTimeAllowedDomains
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("protocolHandlerInstallTimeAllowedDomains", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString ProtocolHandlerInstallTimeAllowedDomains { get; set; }
        
        /// <summary>
        /// True disables automatic upgrades of Protocol Handler to the latest version
        /// <br/><br/> Property Name: ProtocolHandlerInstallTimeDisableAutoUpdate
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: ProtocolHandlerInstallTimeDisableAutoUpdate
        /// <br/>Database Column Property: Site.ProtocolHandlerInstallTimeDisableAutoUpdate
        /// <br/> System Setting Name: ProtocolHandlerInstallTimeDisableAutoUpdate
        /// <br/>System Setting Property Owner: ProtocolHandlerInstallTimeDisableAutoUpdate
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("protocolHandlerInstallTimeDisableAutoUpdate", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean ProtocolHandlerInstallTimeDisableAutoUpdate { get; set; }
        
        /// <summary>
        /// Set "True" to enable protocol handler settings like auto updates and allowed domains for Protocol handler host validation for installer.
        /// <br/><br/> Property Name: ProtocolHandlerInstallTimeSettingsEnabled
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: ProtocolHandlerInstallTimeSettingsEnabled
        /// <br/>Database Column Property: Site.ProtocolHandlerInstallTimeSettingsEnabled
        /// <br/> System Setting Name: ProtocolHandlerInstallTimeSettingsEnabled
        /// <br/>System Setting Property Owner: ProtocolHandlerInstallTimeSettingsEnabled
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("protocolHandlerInstallTimeSettingsEnabled", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean ProtocolHandlerInstallTimeSettingsEnabled { get; set; }
    }
}
