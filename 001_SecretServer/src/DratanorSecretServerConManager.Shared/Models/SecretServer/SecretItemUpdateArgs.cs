namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing the required data to update a secret.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class SecretItemUpdateArgs
{
    /// <summary>
    /// Gets or sets the note to be attached to the updated secret.
    /// </summary>
    [JsonProperty("comment", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Comment { get; set; }

    /// <summary>
    /// Gets or sets the double lock password.
    /// </summary>
    [JsonProperty("doubleLockPassword", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string DoubleLockPassword { get; set; }

    /// <summary>
    /// Gets or sets the File to be uploaded as an associated File Attachment for the Secret.
    /// </summary>
    [JsonProperty("file", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public byte[] File { get; set; }

    /// <summary>
    /// Gets or sets the optional file to be attached to the secret.
    /// </summary>
    [JsonProperty("fileAttachment", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public byte[] FileAttachment { get; set; }

    /// <summary>
    /// Gets or sets the Filename of the file to be uploaded as an associated File Attachment for the Secret.
    /// </summary>
    [JsonProperty("fileName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string FileName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether to force the check in of the Secret.
    /// </summary>
    [JsonProperty("forceCheckIn", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? ForceCheckIn { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether if an inactive Secret is Found, set this flag to <see langword="true"/> to return the results.
    /// </summary>
    [JsonProperty("includeInactive", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? IncludeInactive { get; set; }

    /// <summary>
    /// Gets or sets the new password for the Secret.
    /// </summary>
    [JsonProperty("newPassword", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string NewPassword { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the account does not support automatic credential checkout.
    /// </summary>
    [JsonProperty("noAutoCheckout", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? NoAutoCheckout { get; set; }

    /// <summary>
    /// Gets or sets the Id Number of the ticketing System related to given secret.
    /// </summary>
    [JsonProperty("ticketNumber", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string TicketNumber { get; set; }

    /// <summary>
    /// Gets or sets the ticket system to make related to the Secret.
    /// </summary>
    [JsonProperty("ticketSystemId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? TicketSystemId { get; set; }

    /// <summary>
    /// Gets or sets the value to be applied for update. This is NOT the value returned.
    /// </summary>
    [JsonProperty("value", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Value { get; set; }
}
