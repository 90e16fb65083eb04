namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing a secret audit response.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class SecretAuditModel
{
    /// <summary>
    /// Gets or sets the action performed.
    /// </summary>
    [JsonProperty("action", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Action { get; set; }

    /// <summary>
    /// Gets or sets name given to the action.
    /// </summary>
    [JsonProperty("actionForDisplay", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ActionForDisplay { get; set; }

    /// <summary>
    /// Gets or sets the user that performed the action.
    /// </summary>
    [JsonProperty("byUserDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string ByUserDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the database name for audit record.
    /// </summary>
    [JsonProperty("databaseName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string DatabaseName { get; set; }

    /// <summary>
    /// Gets or sets the date of the audit record.
    /// </summary>
    [JsonProperty("dateRecorded", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public DateTime? DateRecorded { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether there is a recorded proxy session data on this audit item.
    /// </summary>
    [JsonProperty("hasProxySessionData", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? HasProxySessionData { get; set; }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the audit note.
    /// </summary>
    [JsonProperty("notes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Notes { get; set; }

    /// <summary>
    /// Gets or sets the active session messages.
    /// </summary>
    [JsonProperty("recordingMessage", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string RecordingMessage { get; set; }

    /// <summary>
    /// Gets or sets the active recording session Id.
    /// </summary>
    [JsonProperty("recordingSessionId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string RecordingSessionId { get; set; }

    /// <summary>
    /// Gets or sets the active recording session status.
    /// </summary>
    [JsonProperty("recordingStatus", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? RecordingStatus { get; set; }

    /// <summary>
    /// Gets or sets the status of the action.
    /// </summary>
    [JsonProperty("status", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the ticket number associated with the action.
    /// </summary>
    [JsonProperty("ticketNumber", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string TicketNumber { get; set; }

    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    [JsonProperty("username", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Username { get; set; }
}
