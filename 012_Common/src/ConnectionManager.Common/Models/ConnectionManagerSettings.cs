namespace Dratanor.ConnectionManager.Common.Models;

/// <summary>
/// Both flags default to false, so each feature stays off unless a setting turns it on.
/// </summary>
public class ConnectionManagerSettings
{
    /// <summary>
    ///   Whether or not usernames and passwords can be stored locally for Secret Server secrets.
    /// </summary>
    public bool AllowSavingSecretServerCredentials { get; set; }
    /// <summary>
    ///Whether or not the local repository is available to create secrets.
    /// </summary>
    public bool AllowLocalConnections { get; set; }
}
