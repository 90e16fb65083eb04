/*
 * Repository model whose constructor fixes its type to SecretRepositoryType.Local.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Models;

public class LocalRepository : SecretRepository
{
    public LocalRepository()
        : base(SecretRepositoryType.Local)
    {
    }
}
