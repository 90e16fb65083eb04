using System;
using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DevOpsSecretsVaultSyncStatusModel
    {
        public DevOpsSecretsVaultSyncStatusModel()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("active", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? Active { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("dateAdded", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  System.DateTime? DateAdded { get; set; }
        
        /// <summary>
        /// e.g., /secretsvault/sync/3
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("devOpsSecretVaultPath", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string DevOpsSecretVaultPath { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("devOpsSyncMapId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? DevOpsSyncMapId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("lastSyncTime", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  System.DateTime? LastSyncTime { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextSyncTime", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  System.DateTime? NextSyncTime { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? SecretId { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretName", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string SecretName { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("status", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string Status { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("tenantId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? TenantId { get; set; }
    }
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DevOpsSecretVaultSyncUpdateModel
    {
        public DevOpsSecretVaultSyncUpdateModel()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("active", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfBoolean Active { get; set; }
        
        /// <summary>
        /// Required: Valid DevOpsTenantId
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("dsvTenantId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 DsvTenantId { get; set; }
        
        /// <summary>
        /// Required: a valid folder path in DevOps secrets e.g. /secrets/folder1, /secrets/folder2, etc.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("fieldNamesPath", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfStringOf FieldNamesPath { get; set; }
        
        /// <summary>
        /// Required: A valid secret id
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("secretId", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.UpdateFieldValueOfInt32 SecretId { get; set; }
    }
}
