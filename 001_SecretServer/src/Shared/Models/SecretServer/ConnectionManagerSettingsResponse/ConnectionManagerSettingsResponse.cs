/*
 * Adds four boolean flags and a downloadUrl string to the partial
 * ConnectionManagerSettingsResponse; each flag reads as false when it is never set.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    partial class ConnectionManagerSettingsResponse
    {
        public bool allowLocalConnections { get; set; }
        public bool allowSavingCredentials { get; set; }
        public bool hasValidLicense { get; set; }
        public bool isTrialLicense { get; set; }
        public string downloadUrl { get; set; }
    }
}
