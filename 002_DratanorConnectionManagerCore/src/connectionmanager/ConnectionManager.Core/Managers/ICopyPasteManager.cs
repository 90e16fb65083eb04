/*
 * Holds pending copy or cut entities from the secret repository. GetCurrentCommand returns a
 * nullable command type together with its entity list. HasData tells whether anything is held, and
 * Reset clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface ICopyPasteManager
    {
        Task<Tuple<ItemCommandType?, List<SecretRepositoryEntity>>> GetCurrentCommand();
        Task Copy(IEnumerable<SecretRepositoryEntity> entities);
        Task Cut(IEnumerable<SecretRepositoryEntity> entities);
        bool HasData { get; }
        Task Reset();
    }
}
