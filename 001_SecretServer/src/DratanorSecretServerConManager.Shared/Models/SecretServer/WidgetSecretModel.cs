namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

/// <summary>
/// Widget model.
/// </summary>
[GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
public class WidgetSecretModel
{
    /// <summary>
    /// Gets or sets the Folder ID.
    /// </summary>
    [JsonProperty("folderId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? FolderId { get; set; }

    /// <summary>
    /// Gets or sets the full hierarchical path of the secret's folder.
    /// </summary>
    [JsonProperty("folderPath", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string FolderPath { get; set; }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    [JsonProperty("id", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public int? Id { get; set; }

    /// <summary>
    /// Gets or sets the Secret name.
    /// </summary>
    [JsonProperty("secretName", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public string SecretName { get; set; }
}
