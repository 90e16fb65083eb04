/*
 * Contract for listing, adding and removing recently used secrets; creation returns a
 * RecentSecret.
 */
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets
{
    public interface IRecentSecretProvider
    {
        IEnumerable<RecentSecret> GetRecentSecrets();
        RecentSecret CreateRecentSecret(RecentSecret secret);
        void DeleteRecentSecret(RecentSecret secret);
    }
}
