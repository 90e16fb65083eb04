namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing OneTimePassword settings.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class OneTimePasswordSettingsModel
{
    /// <summary>
    /// Gets or sets the backup codes.
    /// </summary>
    [JsonProperty("backupCodes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string BackupCodes { get; set; }

    /// <summary>
    /// Gets or sets time the settings were last updated.
    /// </summary>
    [JsonProperty("dateChanged", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? DateChanged { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether setting is enabled.
    /// </summary>
    [JsonProperty("enabled", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? Enabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether setting is enabled on template.
    /// </summary>
    [JsonProperty("enabledOnTemplate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? EnabledOnTemplate { get; set; }

    /// <summary>
    /// Gets or sets the Key.
    /// </summary>
    [JsonProperty("key", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Key { get; set; }
}
