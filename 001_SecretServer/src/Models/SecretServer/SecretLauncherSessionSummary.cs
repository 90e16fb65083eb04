using Newtonsoft.Json;
using System;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretLauncherSessionSummary 
    {
        public SecretLauncherSessionSummary()
        {
        }
        [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }
        [JsonProperty("endDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? EndDate { get; set; }
        [JsonProperty("secretId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretId { get; set; }
        [JsonProperty("secretSessionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretSessionId { get; set; }
        [JsonProperty("startDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.DateTime? StartDate { get; set; }
        [JsonProperty("userName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? UserName { get; set; }
    }
}
