/*
 * Wrapper whose vaults list holds the Vault entries of one response.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class VaultsList
    {
        public VaultsList()
        {
        }

        public List<Vault> vaults { get; set; }
    }
}
