namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationSecurityPatchModel
    {
        public ConfigurationSecurityPatchModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("allowWebServiceHttpGet", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean AllowWebServiceHttpGet { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("auditTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean AuditTlsErrors { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("auditTlsErrorsDebug", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean AuditTlsErrorsDebug { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("certificateChainPolicyOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfString CertificateChainPolicyOptions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("clientCertificateIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfString ClientCertificateIds { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("databaseIntegrityMonitoringSymmetricKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfString DatabaseIntegrityMonitoringSymmetricKey { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableDatabaseIntegrityMonitoring", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean EnableDatabaseIntegrityMonitoring { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableFileRestrictions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean EnableFileRestrictions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableFrameBlocking", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean EnableFrameBlocking { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableHSTS", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean EnableHSTS { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fileExtensionRestrictions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfString FileExtensionRestrictions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fipsEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean FipsEnabled { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("forceHttps", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean ForceHttps { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hideVersionNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean HideVersionNumber { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hstsMaxAge", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfInt32 HstsMaxAge { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maximumFileSizeBytes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfString MaximumFileSizeBytes { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maximumFileSizeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean MaximumFileSizeSupported { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("webPasswordFillerRequiresFullDomainMatch", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public Models.SecretServer.UpdateFieldValueOfBoolean WebPasswordFillerRequiresFullDomainMatch { get; set; }
    }
}
