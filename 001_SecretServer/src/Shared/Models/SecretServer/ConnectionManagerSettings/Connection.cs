/*
 * Pairs a url string with an oAuthProfileId string and has no logic.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class Connection
    {
        public string url { get; set; }
        public string oAuthProfileId { get; set; }

    }
}
