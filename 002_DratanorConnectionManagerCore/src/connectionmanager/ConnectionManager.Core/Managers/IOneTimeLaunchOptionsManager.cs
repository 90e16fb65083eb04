/*
 * Reads a new-repository file to get its repositories and the one to create. Can delete that file,
 * and checks whether the local vault is disabled.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IOneTimeLaunchOptionsManager
    {
        SecretServerRepository[] CheckNewRepositoryFile();

        SecretServerRepository GetRepositoryToCreate();

        void DeleteNewRepositoryFile();

        bool CheckDisableLocalVault();
    }
}
