using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretServerSettingsImportCapabilitiesArgs
    {
        public SecretServerSettingsImportCapabilitiesArgs()
        {
        }

        [JsonProperty("file", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string File { get; set; }

        [JsonProperty("isImport", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsImport { get; set; }
    }
}
