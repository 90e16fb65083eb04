using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// Represents the form values in the Admin->Configuration->Email page
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationEmailPatchModel
    {
        public ConfigurationEmailPatchModel()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fromEmailAddress", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString FromEmailAddress { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sendLegacyEmails", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalBoolean SendLegacyEmails { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpCheckCertificateRevocation", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalBoolean SmtpCheckCertificateRevocation { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpDomain", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString SmtpDomain { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpPassword", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString SmtpPassword { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpPort", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalInt32 SmtpPort { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpServer", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString SmtpServer { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpUseCredentials", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean SmtpUseCredentials { get; set; }
        
        /// <summary>
        /// Allows for encrypted communications between this Secret Server and the SMTP Server. Check with the SMTP system administrator for this setting.
        /// <br/><br/> Property Name: SmtpUseImplicitSSL
        /// <br/><br/>Database Column Length: 1
        /// <br/>Database Column Name: SmtpUseImplicitSSL
        /// <br/>Database Column Property: Site.SmtpUseImplicitSSL
        /// <br/> System Setting Name: SmtpUseImplicitSSL
        /// <br/>System Setting Property Owner: SmtpUseImplicitSSL
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("smtpUseImplicitSSL", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfOptionalBoolean SmtpUseImplicitSSL { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpUserName", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfString SmtpUserName { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("smtpUseSSL", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean SmtpUseSSL { get; set; }
    }
}
