/*
 * Vault description: id, name and type, default, active and global-default flags, and the vault's
 * Connection object.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class Vault
    {
        public Vault()
        {
        }

        public string vaultId { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public bool isDefault { get; set; }

        public bool isActive { get; set; }

        public bool isGlobalDefault { get; set; }

        public Connection connection { get; set; }
    }
}
