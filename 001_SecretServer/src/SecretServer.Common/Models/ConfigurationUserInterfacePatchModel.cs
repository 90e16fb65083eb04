using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Represents the form values in the Admin->Configuration->User Interface page
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationUserInterfacePatchModel
    {
        public ConfigurationUserInterfacePatchModel()
        {
        }
        
        /// <summary>
        /// If true, users can select a theme when they log in.
        /// <br/><br/> Property Name: AllowUserToSelectTheme
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: AllowUserToSelectTheme
        /// <br/>Database Column Property: Site.AllowUserToSelectTheme
        /// <br/> System Setting Name: AllowUserToSelectTheme
        /// <br/>System Setting Property Owner: AllowUserToSelectTheme
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("allowUserToSelectTheme", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean AllowUserToSelectTheme { get; set; }
        
        /// <summary>
        /// Image for the logo that appears when the sidebar is collapsed.
        /// <br/><br/> Property Name: CustomLogoCollapsed
        /// <br/><br/>Database Column Length: 255
        /// <br/>Database Column Name: CustomLogoCollapsed
        /// <br/>Database Column Property: Site.CustomLogoCollapsed
        /// <br/> System Setting Name: CustomLogoCollapsed
        /// <br/>System Setting Property Owner: CustomLogoCollapsed
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("customLogoCollapsed", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString CustomLogoCollapsed { get; set; }
        
        /// <summary>
        /// Image for the logo that appears when the sidebar is expanded.
        /// <br/><br/> Property Name: CustomLogoFullSize
        /// <br/><br/>Database Column Length: 255
        /// <br/>Database Column Name: CustomLogoFullSize
        /// <br/>Database Column Property: Site.CustomLogoFullSize
        /// <br/> System Setting Name: CustomLogoFullSize
        /// <br/>System Setting Property Owner: CustomLogoFullSize
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("customLogoFullSize", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString CustomLogoFullSize { get; set; }
        
        /// <summary>
        /// Default theme for the Web UI when it is set to "Classic" mode.
        /// <br/><br/> Property Name: DefaultClassicTheme
        /// <br/><br/>Database Column Length: 128
        /// <br/>Database Column Name: DefaultClassicTheme
        /// <br/>Database Column Property: Site.DefaultClassicTheme
        /// <br/> System Setting Name: DefaultClassicTheme
        /// <br/>System Setting Property Owner: DefaultClassicTheme
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("defaultClassicTheme", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString DefaultClassicTheme { get; set; }
        
        /// <summary>
        /// Enables a new look and feel for the Web UI.
        /// <br/><br/> Property Name: NewUiDefault
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: NewUiDefault
        /// <br/>Database Column Property: Site.NewUiDefault
        /// <br/> System Setting Name: NewUiDefault
        /// <br/>System Setting Property Owner: NewUiDefault
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("newUiDefault", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean NewUiDefault { get; set; }
    }
}
