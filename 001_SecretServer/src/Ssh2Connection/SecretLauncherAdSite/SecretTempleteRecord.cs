/*
 * Pairs an integer id with a name string.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class SecretTempleteRecord
    {
        public int id { get; set; }

        public string name { get; set; }
    }
}
