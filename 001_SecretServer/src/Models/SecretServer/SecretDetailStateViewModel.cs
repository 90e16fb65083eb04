using Newtonsoft.Json.Converters;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Model representing the secret details state view.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class SecretDetailStateViewModel
{
    /// <summary>
    /// Gets or sets the <see cref="SecretDetailActionType"/>.
    /// </summary>
    [JsonProperty("actions", ItemConverterType = typeof(StringEnumConverter), Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public ICollection<SecretDetailActionType> Actions { get; set; }

    /// <summary>
    /// Gets or sets the <see cref="AvailableActions"/>.
    /// </summary>
    [JsonProperty("availableActions", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public AvailableActions availableActions { get; set; }

    /// <summary>
    /// Gets or sets the user that the secret is checked out to.
    /// </summary>
    [JsonProperty("checkedOutUserDisplayName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string CheckedOutUserDisplayName { get; set; }

    /// <summary>
    /// Gets or sets the user Id that the secret is checked out to.
    /// </summary>
    [JsonProperty("checkedOutUserId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? CheckedOutUserId { get; set; }

    /// <summary>
    /// Gets or sets the check out interval in minutes for the secret.
    /// </summary>
    [JsonProperty("checkOutIntervalMinutes", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? CheckOutIntervalMinutes { get; set; }

    /// <summary>
    /// Gets or sets minutes left before the secret will be checked back in. Negative indicates minutes past the check in time.
    /// </summary>
    [JsonProperty("checkOutMinutesRemaining", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? CheckOutMinutesRemaining { get; set; }

    /// <summary>
    /// Gets or sets when you are nearing the remaining time on a secret, provide a warning that it will expire soon. If this shouldn't expire, return null.
    /// </summary>
    [JsonProperty("warningMinutesRemaining", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? WarningMinutesRemaining { get; set; }

    /// <summary>
    /// Gets or sets the marker for minutes to change the remaining time display.
    /// </summary>
    [JsonProperty("remainingTimeWarningMinuteMarker", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? RemainingTimeWarningMinuteMarker { get; set; }

    /// <summary>
    /// Gets or sets the folder Id.
    /// </summary>
    [JsonProperty("folderId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? FolderId { get; set; }

    /// <summary>
    /// Gets or sets the folder name.
    /// </summary>
    [JsonProperty("folderName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string FolderName { get; set; }

    /// <summary>
    /// Gets or sets the Id.
    /// </summary>
    [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the secret is still active or otherwise deleted.
    /// </summary>
    [JsonProperty("isActive", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsActive { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the secret is checked out.
    /// </summary>
    [JsonProperty("isCheckedOut", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsCheckedOut { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether true when the secret is checked out to the current user.
    /// </summary>
    [JsonProperty("isCheckedOutByCurrentUser", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? IsCheckedOutByCurrentUser { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a password change is initiated and awaiting completion.
    /// </summary>
    [JsonProperty("passwordChangePending", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public bool? PasswordChangePending { get; set; }

    /// <summary>
    /// Gets or sets the role level to the secret.
    /// </summary>
    [JsonProperty("role", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string Role { get; set; }

    /// <summary>
    /// Gets or sets the name of the secret.
    /// </summary>
    [JsonProperty("secretName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string SecretName { get; set; }

    /// <summary>
    /// Gets or sets the state of the secret.
    /// </summary>
    [JsonProperty("secretState", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    [JsonConverter(typeof(StringEnumConverter))]
    public SecretAccessRequired? SecretState { get; set; }
}
