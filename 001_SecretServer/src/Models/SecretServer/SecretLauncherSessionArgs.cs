using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretLauncherSessionArgs
    {
        public SecretLauncherSessionArgs()
        {
        }
        [JsonProperty("action", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SessionActions? Action { get; set; }
        [JsonProperty("message", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Message { get; set; }
        [JsonProperty("secretId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretId { get; set; }
        [JsonProperty("secretSessionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretSessionId { get; set; }
    }
}
