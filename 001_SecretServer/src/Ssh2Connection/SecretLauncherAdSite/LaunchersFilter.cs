/*
 * Holds the secret id that LaunchersResponse carries as its filter.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class LaunchersFilter
    {
        public int secretId { get; set; }
    }
}
