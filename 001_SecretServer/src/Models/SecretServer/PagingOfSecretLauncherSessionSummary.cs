using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PagingOfSecretLauncherSessionSummary 
    {
        public PagingOfSecretLauncherSessionSummary()
        {
        }
        [JsonProperty("batchCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? BatchCount { get; set; }
        [JsonProperty("currentPage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? CurrentPage { get; set; }
        [JsonProperty("hasNext", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasNext { get; set; }
        [JsonProperty("hasPrev", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasPrev { get; set; }
        [JsonProperty("nextSkip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? NextSkip { get; set; }
        [JsonProperty("pageCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PageCount { get; set; }
        [JsonProperty("prevSkip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? PrevSkip { get; set; }
        [JsonProperty("records", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SecretLauncherSessionSummary>? Records { get; set; }
        [JsonProperty("severity", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public Severity? Severity { get; set; }
        [JsonProperty("skip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Skip { get; set; }
        [JsonProperty("sortBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<Sort>? SortBy { get; set; }
        [JsonProperty("success", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Success { get; set; }
        [JsonProperty("take", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Take { get; set; }
        [JsonProperty("total", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Total { get; set; }
    }
}
