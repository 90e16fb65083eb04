using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ViewFieldValueOfConfigurationEmailModel
    {
        public ViewFieldValueOfConfigurationEmailModel()
        {
        }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("fieldInputType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string FieldInputType { get; set; }

        [JsonProperty("hasHistory", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasHistory { get; set; }

        [JsonProperty("helpLink", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string HelpLink { get; set; }

        [JsonProperty("hidden", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Hidden { get; set; }

        [JsonProperty("hideOnView", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? HideOnView { get; set; }

        [JsonProperty("isRequired", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsRequired { get; set; }

        [JsonProperty("label", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("placeholder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Placeholder { get; set; }

        [JsonProperty("readOnly", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? ReadOnly { get; set; }

        [JsonProperty("readOnlyReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string ReadOnlyReason { get; set; }

        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }

        [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ConfigurationEmailModel Value { get; set; }
    }
}
