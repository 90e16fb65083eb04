/*
 * Newtonsoft.Json shape of one stored user setting, which maps camelCase payload keys to
 * PascalCase properties.
 */
using System.Net.Mail;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    internal sealed class UserSetting
    {
        public UserSetting()
        {
        }

        /// <summary>
        /// All the identifiers here are typed as strings, not numbers.
        /// </summary>
        [JsonProperty("userSettingId")]
        public string UserSettingId { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("settingId")]
        public string SettingId { get; set; }

        [JsonProperty("settingName")]
        public string SettingName { get; set; }

        [JsonProperty("settingKey")]
        public string SettingKey { get; set; }

        /// <summary>
        /// Holds the value as text, matching the string Value that SetUserSetting sends.
        /// </summary>
        [JsonProperty("settingValue")]
        public string SettingValue { get; set; }

        [JsonProperty("settingCode")]
        public string SettingCode { get; set; }
    }
}
