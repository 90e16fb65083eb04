using Newtonsoft.Json;
using System.Collections.Generic;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailGeneralUpdateModel 
    {
        public SecretDetailGeneralUpdateModel()
        {
        }
        [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean? Active { get; set; }
        [JsonProperty("enableInheritSecretPolicy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean? EnableInheritSecretPolicy { get; set; }
        [JsonProperty("folder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32? Folder { get; set; }
        [JsonProperty("generateSshKeys", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? GenerateSshKeys { get; set; }
        [JsonProperty("heartbeatEnabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfBoolean? HeartbeatEnabled { get; set; }
        [JsonProperty("isOutOfSync", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalBoolean? IsOutOfSync { get; set; }
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfString? Name { get; set; }
        [JsonProperty("secretFields", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<UpdateTemplateFieldOfString>? SecretFields { get; set; }
        [JsonProperty("secretPolicy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32? SecretPolicy { get; set; }
        [JsonProperty("site", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32? Site { get; set; }
        [JsonProperty("template", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public UpdateFieldValueOfOptionalInt32? Template { get; set; }
    }
}
