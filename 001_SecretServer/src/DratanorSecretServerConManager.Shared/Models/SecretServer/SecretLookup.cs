namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing a secret Lookup object.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class SecretLookup
{
    /// <summary>
    /// Gets or sets the Secret ID.
    /// </summary>
    [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the value for the secret.
    /// </summary>
    [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Value { get; set; }
}
