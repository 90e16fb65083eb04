using System;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ConfigurationSshCommandMenuModel
    {
        public ConfigurationSshCommandMenuModel()
        {
        }

        [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? Active { get; set; }

        [JsonProperty("description", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("sshCommandMenuGuid", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public Guid? SshCommandMenuGuid { get; set; }

        [JsonProperty("sshCommandMenuId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SshCommandMenuId { get; set; }
    }
}
