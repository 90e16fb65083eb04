namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing the result of a Categorized List Item.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class CategorizedListItemValueResult
{
    /// <summary>
    /// Gets or sets the collection o <see cref="ICategorizedListItemValue"/>.
    /// </summary>
    [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<ICategorizedListItemValue> Value { get; set; }
}
