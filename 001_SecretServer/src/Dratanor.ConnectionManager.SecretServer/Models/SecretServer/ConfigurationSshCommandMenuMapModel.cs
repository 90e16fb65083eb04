using System;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationSshCommandMenuMapModel
    {
        public ConfigurationSshCommandMenuMapModel()
        {
        }

        [JsonProperty("sortOrder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SortOrder { get; set; }

        [JsonProperty("sshCommandGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SshCommandGuid { get; set; }

        [JsonProperty("sshCommandMenuGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SshCommandMenuGuid { get; set; }
    }
}
