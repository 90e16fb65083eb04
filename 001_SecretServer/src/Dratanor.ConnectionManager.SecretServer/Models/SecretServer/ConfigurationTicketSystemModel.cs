using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationTicketSystemModel
    {
        public ConfigurationTicketSystemModel()
        {
        }

        [JsonProperty("ticketSystemList", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<TicketSystemModelV2> TicketSystemList { get; set; }

        [JsonProperty("warnings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public DictionaryOfStringAndString Warnings { get; set; }
    }
}
