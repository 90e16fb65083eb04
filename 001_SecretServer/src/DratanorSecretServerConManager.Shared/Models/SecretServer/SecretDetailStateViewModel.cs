using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing the <see cref="AvailableActions"/>.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class AvailableActions
{
    /// <summary>
    /// Gets or sets the extend checkout feature is available.
    /// </summary>
    [JsonProperty("extendCheckOut", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? extendCheckOut { get; set; }
}
