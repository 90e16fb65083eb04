using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// This endoint will return summary status for all integration sync mappings.  The statuses that are returned are:  InProgress,Active,Warning and Error
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PagingOfDevOpsSecretsVaultSyncStatusSummary
    {
        public PagingOfDevOpsSecretsVaultSyncStatusSummary()
        {
        }
        
        [Newtonsoft.Json.JsonPropertyAttribute("batchCount", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? BatchCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("currentPage", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? CurrentPage { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hasNext", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? HasNext { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("hasPrev", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? HasPrev { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("nextSkip", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? NextSkip { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("pageCount", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? PageCount { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("prevSkip", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? PrevSkip { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("records", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  System.Collections.Generic.ICollection<Dratanor.ConnectionManager.SecretServer.Models.SecretServer.DevOpsSecretsVaultSyncStatusSummary> Records { get; set; }
        
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [Newtonsoft.Json.JsonPropertyAttribute("severity", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Severity? Severity { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("skip", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? Skip { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("sortBy", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  System.Collections.Generic.ICollection<Dratanor.ConnectionManager.SecretServer.Models.SecretServer.Sort> SortBy { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("success", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  bool? Success { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("take", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? Take { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("total", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  int? Total { get; set; }
    }
    

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class DevOpsSecretsVaultSyncStatusSummary
    {
        public DevOpsSecretsVaultSyncStatusSummary()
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
        
        [Newtonsoft.Json.JsonPropertyAttribute("secretName", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string SecretName { get; set; }
        
        [Newtonsoft.Json.JsonPropertyAttribute("status", Required=Newtonsoft.Json.Required.Default, NullValueHandling=Newtonsoft.Json.NullValueHandling.Ignore)]
        public  string Status { get; set; }
    }
}
