using Newtonsoft.Json;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateTemplateFieldOfString 
    {
        public UpdateTemplateFieldOfString()
        {
        }
        [JsonProperty("dirty", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Dirty { get; set; }
        [JsonProperty("slug", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Slug { get; set; }
        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Value { get; set; }
    }
}
