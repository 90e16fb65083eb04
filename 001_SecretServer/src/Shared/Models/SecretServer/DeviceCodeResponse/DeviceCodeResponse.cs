/*
 * Maps a device code response whose JSON keys are snake_case onto properties through explicit
 * JsonProperty names. The integer fields stay 0 and the strings stay null when their keys are
 * absent.
 */
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    public class DeviceCodeResponse
    {
        [JsonProperty("expires_in")]
        public int expires_in { get; set; }

        [JsonProperty("user_code")]
        public string user_code { get; set; }

        [JsonProperty("interval")]
        public int interval { get; set; }

        [JsonProperty("device_code")]
        public string device_code { get; set; }

        [JsonProperty("verification_uri")]
        public string verification_uri { get; set; }
    }
}
