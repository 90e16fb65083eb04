using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model containing the secret detail settings.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class SecretDetailSettingsModel
{
    /// <summary>
    /// Gets or sets the secret expiration date.
    /// </summary>
    [JsonProperty("expirationDate", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? ExpirationDate { get; set; }

    /// <summary>
    /// Gets or sets the expiration interval in days.
    /// </summary>
    [JsonProperty("expirationDayInterval", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? ExpirationDayInterval { get; set; }

    /// <summary>
    /// Gets or sets the expiration template text.
    /// </summary>
    [JsonProperty("expirationTemplateText", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ExpirationTemplateText { get; set; }

    /// <summary>
    /// Gets or sets the expiration type.
    /// </summary>
    [JsonProperty("expirationType", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public SecretDetailExpirationType? ExpirationType { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="OneTimePasswordSettingsModel"/> settings.
    /// </summary>
    [JsonProperty("oneTimePasswordSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public OneTimePasswordSettingsModel OneTimePasswordSettings { get; set; }

    /// <summary>
    /// Gets or sets the RDP settings.
    /// </summary>
    [JsonProperty("rdpLauncherSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public RdpLauncherSettingsModel RdpLauncherSettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether emails are sent when changed.
    /// </summary>
    [JsonProperty("sendEmailWhenChanged", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? SendEmailWhenChanged { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether emails are sent when a heartbeat fails.
    /// </summary>
    [JsonProperty("sendEmailWhenHeartbeatFails", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? SendEmailWhenHeartbeatFails { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether emails are sent when viewed.
    /// </summary>
    [JsonProperty("sendEmailWhenViewed", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? SendEmailWhenViewed { get; set; }

    /// <summary>
    /// Gets or sets the SSH launcher settings.
    /// </summary>
    [JsonProperty("sshLauncherSettings", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public SshLauncherSettingsModel SshLauncherSettings { get; set; }
}
