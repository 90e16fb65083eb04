using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConnectionManagerSettingsModel
    {
        public ConnectionManagerSettingsModel()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("allowLocalConnections", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? AllowLocalConnections { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("allowSavingCredentials", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? AllowSavingCredentials { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("downloadUrl", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string DownloadUrl { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hasValidLicense", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? HasValidLicense { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("isTrialLicense", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? IsTrialLicense { get; set; }
    }
}
