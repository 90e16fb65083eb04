using Newtonsoft.Json;
using System.Collections.Generic;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SecretDetailGeneralViewModel 
    {
        public SecretDetailGeneralViewModel()
        {
        }
        [JsonProperty("active", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean? Active { get; set; }
        [JsonProperty("autoChangePassword", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean? AutoChangePassword { get; set; }
        [JsonProperty("canGenerateSshKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? CanGenerateSshKey { get; set; }
        [JsonProperty("enableInheritSecretPolicy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean? EnableInheritSecretPolicy { get; set; }
        [JsonProperty("expiration", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfString? Expiration { get; set; }
        [JsonProperty("fields", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<ViewTemplateFieldOfString>? Fields { get; set; }
        [JsonProperty("folder", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32? Folder { get; set; }
        [JsonProperty("heartbeatEnabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean? HeartbeatEnabled { get; set; }
        [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? Id { get; set; }
        [JsonProperty("isFavorite", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsFavorite { get; set; }
        [JsonProperty("isOutOfSync", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfBoolean? IsOutOfSync { get; set; }
        [JsonProperty("isTotpEnabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsTotpEnabled { get; set; }
        [JsonProperty("lastHeartBeatCheck", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalDateTime? LastHeartBeatCheck { get; set; }
        [JsonProperty("lastHeartBeatStatus", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfSecretDetailHeartbeatStatus? LastHeartBeatStatus { get; set; }
        [JsonProperty("launchers", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public System.Collections.Generic.ICollection<SecretDetailLauncher>? Launchers { get; set; }
        [JsonProperty("name", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfString? Name { get; set; }
        [JsonProperty("outOfSyncReason", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfString? OutOfSyncReason { get; set; }
        [JsonProperty("secretPolicy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32? SecretPolicy { get; set; }
        [JsonProperty("site", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32? Site { get; set; }
        [JsonProperty("slugPrivateKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? SlugPrivateKey { get; set; }
        [JsonProperty("slugPublicKey", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? SlugPublicKey { get; set; }
        [JsonProperty("template", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public ViewFieldValueOfOptionalInt32? Template { get; set; }
        [JsonProperty("totpPasswordSlug", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public string? TotpPasswordSlug { get; set; }
    }
}
