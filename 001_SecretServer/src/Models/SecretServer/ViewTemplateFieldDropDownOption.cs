using Newtonsoft.Json;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewTemplateFieldDropDownOption 
    {
        public ViewTemplateFieldDropDownOption()
        {
        }
        [JsonProperty("fieldValue", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? FieldValue { get; set; }
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }
        [JsonProperty("text", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? Text { get; set; }
    }
}
