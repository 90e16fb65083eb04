using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SshLauncherSettingsModel 
    {
        public SshLauncherSettingsModel()
        {
        }
        [JsonProperty("canConnectAsCredentials", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? CanConnectAsCredentials { get; set; }
        [JsonProperty("launcherType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SshRunLauncherType? LauncherType { get; set; }
        [JsonProperty("secretId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SecretId { get; set; }
        [JsonProperty("secretName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? SecretName { get; set; }
        [JsonProperty("sshKeyExtendedTypeId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? SshKeyExtendedTypeId { get; set; }
    }
}
