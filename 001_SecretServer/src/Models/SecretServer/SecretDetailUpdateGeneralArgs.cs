using Newtonsoft.Json;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailUpdateGeneralArgs 
    {
        public SecretDetailUpdateGeneralArgs()
        {
        }
        [JsonProperty("data", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public SecretDetailGeneralUpdateModel? Data { get; set; }
    }
}
