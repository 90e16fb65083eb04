using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Represents the form values in the Admin->Configuration->Launcher page
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationLauncherSettingsPatchModel
    {
        public ConfigurationLauncherSettingsPatchModel()
        {
        }
        
        /// <summary>
        /// True will check in any checked out secrets when the last secret launcher instance closes.
        /// <br/><br/> Property Name: CheckInSecretOnLastLauncherClose
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: CheckInSecretOnLastLauncherClose
        /// <br/>Database Column Property: Site.CheckInSecretOnLastLauncherClose
        /// <br/> System Setting Name: CheckInSecretOnLastLauncherClose
        /// <br/>System Setting Property Owner: CheckInSecretOnLastLauncherClose
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("checkInSecretOnLastLauncherClose", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean CheckInSecretOnLastLauncherClose { get; set; }
        
        /// <summary>
        /// True will close the local launcher instance when a secret is checked in.
        /// <br/><br/> Property Name: CloseLauncherOnCheckInSecret
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: CloseLauncherOnCheckInSecret
        /// <br/>Database Column Property: Site.CloseLauncherOnCheckInSecret
        /// <br/> System Setting Name: CloseLauncherOnCheckInSecret
        /// <br/>System Setting Property Owner: CloseLauncherOnCheckInSecret
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("closeLauncherOnCheckInSecret", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean CloseLauncherOnCheckInSecret { get; set; }
        
        /// <summary>
        /// True will allow downloads of the secret launcher containing domains.
        /// <br/><br/> Property Name: EnableDomainDownload
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: EnableDomainDownload
        /// <br/>Database Column Property: Site.EnableDomainDownload
        /// <br/> System Setting Name: EnableDomainDownload
        /// <br/>System Setting Property Owner: EnableDomainDownload
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("enableDomainDownload", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean EnableDomainDownload { get; set; }
        
        /// <summary>
        /// True to allow Secret Launcher users to specify a domain in which the Secret Server app, server, or user exists.
        /// <br/><br/> Property Name: EnableDomainUpload
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: EnableDomainUpload
        /// <br/>Database Column Property: Site.EnableDomainUpload
        /// <br/> System Setting Name: EnableDomainUpload
        /// <br/>System Setting Property Owner: EnableDomainUpload
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("enableDomainUpload", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean EnableDomainUpload { get; set; }
        
        /// <summary>
        /// True allows users to launch secrets that require the Secret Launcher. The launcher contains the software that allows a local application (for example SSH client) to run over the Secret Server UI.
        /// <br/><br/> Property Name: EnableLauncher
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: EnableLauncher
        /// <br/>Database Column Property: Site.EnableLauncher
        /// <br/> System Setting Name: EnableLauncher
        /// <br/>System Setting Property Owner: EnableLauncher
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("enableLauncher", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean EnableLauncher { get; set; }
        
        /// <summary>
        /// True will allow the secret launcher to automatically update its version so users can take advantage of any new features.
        /// <br/><br/> Property Name: EnableLauncherAutoUpdate
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: EnableLauncherAutoUpdate
        /// <br/>Database Column Property: Site.EnableLauncherAutoUpdate
        /// <br/> System Setting Name: EnableLauncherAutoUpdate
        /// <br/>System Setting Property Owner: EnableLauncherAutoUpdate
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("enableLauncherAutoUpdate", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean EnableLauncherAutoUpdate { get; set; }
        
        /// <summary>
        /// This setting pre-parses known web site URLs to the known password form fields of those domains. It does not launch a web browser, instead it allows the launcher to perform programmatic posting as a web browser would. This locks the URL so no end-user modification is allowed to change the domain ensuring they can not capture the password and type it into a known bogus phishing site.
        /// True enables the known web site URLs to be parsed to the known password form fields of those domains for stored passwords. False allows the secrets to open with the Custom URL set in the secrets Launcher tab.
        /// If the site uses a non-secure http:// prefix instead of the https:// prefix, change this option to false.
        /// If the site uses AD authentication instead of Forms authentication, change this option to false.
        /// If client browser security (such as IE in Enhanced Mode) is causing this feature not to function, change this option to false.
        /// <br/><br/> Property Name: EnableWebParsing
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: EnableWebParsing
        /// <br/>Database Column Property: Site.EnableWebParsing
        /// <br/> System Setting Name: EnableWebParsing
        /// <br/>System Setting Property Owner: EnableWebParsing
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("enableWebParsing", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean EnableWebParsing { get; set; }
        
        /// <summary>
        /// Per-User: Install the bootstrapping launcher under the current user profile. The current user must run Secret Server logon and install the bootstrapping launcher for each user on the computer, otherwise the user will be prompted to launch the website directly to use the web launcher feature.
        /// Machine-Wide: Install the bootstrapping launcher under Program Files (x86). All users on the computer will have the bootstrapping launcher when they run Secret Server logon for the first time.
        /// <br/><br/> Property Name: LauncherDeploymentType
        /// <br/><br/>Database Column Length: N/A
        /// <br/>Database Column Name: LauncherDeploymentType
        /// <br/>Database Column Property: Site.LauncherDeploymentType
        /// <br/> System Setting Name: LauncherDeploymentType
        /// <br/>System Setting Property Owner: LauncherDeploymentType
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("launcherDeploymentType", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfLauncherDeploymentType LauncherDeploymentType { get; set; }
        
        /// <summary>
        /// True will send the secret URL to the launcher when secrets are launched.
        /// <br/><br/> Property Name: SendSecretUrlToLauncher
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: SendSecretUrlToLauncher
        /// <br/>Database Column Property: Site.SendSecretUrlToLauncher
        /// <br/> System Setting Name: SendSecretUrlToLauncher
        /// <br/>System Setting Property Owner: SendSecretUrlToLauncher
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("sendSecretUrlToLauncher", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean SendSecretUrlToLauncher { get; set; }
    }
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateFieldValueOfLauncherDeploymentType
    {
        public UpdateFieldValueOfLauncherDeploymentType()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dirty", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? Dirty { get; set; }
        
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonPropertyAttribute("value", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.LauncherDeploymentType? Value { get; set; }
    }
}
