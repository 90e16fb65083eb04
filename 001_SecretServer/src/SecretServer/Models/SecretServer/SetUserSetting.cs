/*
 * Newtonsoft.Json payload for setting a user setting, serialized under the camelCase keys
 * settingCode, settingName and value.
 */
using System.Net.Mail;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    internal sealed class SetUserSetting
    {
        public SetUserSetting()
        {
        }

        [JsonProperty("settingCode")]
        public string SettingCode { get; set; }

        [JsonProperty("settingName")]
        public string SettingName { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
