using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models;

/// <summary>
/// TotalCount counts every match, so it can exceed Entities.Count when only one page is returned.
/// </summary>
public sealed class GetEntitiesResult
{
    /// <summary>
    ///   The total count of items in the Secret Server repository.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    ///   The secrets in the repository.
    /// </summary>
    public List<SecretRepositoryEntity> Entities { get; set; }
}
