using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class RdpLauncherSettingsModel 
    {
        public RdpLauncherSettingsModel()
        {
        }
        [JsonProperty("allowClipboard", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? AllowClipboard { get; set; }
        [JsonProperty("allowDrives", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? AllowDrives { get; set; }
        [JsonProperty("allowPrinters", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? AllowPrinters { get; set; }
        [JsonProperty("allowSmartCards", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? AllowSmartCards { get; set; }
        [JsonProperty("connectToConsole", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? ConnectToConsole { get; set; }
        [JsonProperty("launcherHeight", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? LauncherHeight { get; set; }
        [JsonProperty("launcherWidth", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        public int? LauncherWidth { get; set; }
        [JsonProperty("useCustomLauncherResolution", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
        [JsonConverter(typeof(StringEnumConverter))]
        public YesNoPreferenceOption? UseCustomLauncherResolution { get; set; }
    }
}
