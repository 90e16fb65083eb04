using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Paging of <see cref="SecretAuditModel"/>.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class PagingOfSecretAuditModel
{
    /// <summary>
    /// Gets or sets the number of items per page.
    /// </summary>
    [JsonProperty("batchCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? BatchCount { get; set; }

    /// <summary>
    /// Gets or sets the current page.
    /// </summary>
    [JsonProperty("currentPage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? CurrentPage { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there are more pages.
    /// </summary>
    [JsonProperty("hasNext", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? HasNext { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there are previous pages.
    /// </summary>
    [JsonProperty("hasPrev", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? HasPrev { get; set; }

    /// <summary>
    /// Gets or sets the number to skip to get the next page.
    /// </summary>
    [JsonProperty("nextSkip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? NextSkip { get; set; }

    /// <summary>
    /// Gets or sets the number of pages.
    /// </summary>
    [JsonProperty("pageCount", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? PageCount { get; set; }

    /// <summary>
    /// Gets or sets the number to skip to get the previous page.
    /// </summary>
    [JsonProperty("prevSkip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? PrevSkip { get; set; }

    /// <summary>
    /// Gets or sets the collection of records.
    /// </summary>
    [JsonProperty("records", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<SecretAuditModel> Records { get; set; }

    /// <summary>
    /// Gets or sets the severity of messages.
    /// </summary>
    [JsonProperty("severity", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public Severity? Severity { get; set; }

    /// <summary>
    /// Gets or sets the number of records to skip from the query.
    /// </summary>
    [JsonProperty("skip", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Skip { get; set; }

    /// <summary>
    /// Gets or sets the collection of sorting applied.
    /// </summary>
    [JsonProperty("sortBy", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<Sort> SortBy { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the response was successful.
    /// </summary>
    [JsonProperty("success", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? Success { get; set; }

    /// <summary>
    /// Gets or sets the number of records taken from the query.
    /// </summary>
    [JsonProperty("take", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Take { get; set; }

    /// <summary>
    /// Gets or sets the total number of records found in the query.
    /// </summary>
    [JsonProperty("total", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Total { get; set; }
}
