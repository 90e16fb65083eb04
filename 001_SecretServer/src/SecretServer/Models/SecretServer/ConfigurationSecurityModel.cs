namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public partial class ConfigurationSecurityModel
    {
        public ConfigurationSecurityModel()
        {
        }

        [Newtonsoft.Json.JsonPropertyAttribute("allowWebServiceHttpGet", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AllowWebServiceHttpGet { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("auditTlsErrors", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AuditTlsErrors { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("auditTlsErrorsDebug", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AuditTlsErrorsDebug { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("certificateChainPolicyOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CertificateChainPolicyOptions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("clientCertificateIds", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientCertificateIds { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("databaseIntegrityMonitoringSymmetricKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DatabaseIntegrityMonitoringSymmetricKey { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableDatabaseIntegrityMonitoring", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableDatabaseIntegrityMonitoring { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableFileRestrictions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableFileRestrictions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableFrameBlocking", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableFrameBlocking { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("enableHSTS", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableHSTS { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fileExtensionRestrictions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string FileExtensionRestrictions { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("fipsEnabled", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? FipsEnabled { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("forceHttps", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? ForceHttps { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hideVersionNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? HideVersionNumber { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hstsMaxAge", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? HstsMaxAge { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maximumFileSizeBytes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string MaximumFileSizeBytes { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("maximumFileSizeSupported", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? MaximumFileSizeSupported { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("webPasswordFillerRequiresFullDomainMatch", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? WebPasswordFillerRequiresFullDomainMatch { get; set; }
    }
}
