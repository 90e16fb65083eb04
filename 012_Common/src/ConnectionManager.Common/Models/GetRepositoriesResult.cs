using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models;

/// <summary>
/// TotalCount counts every match, so it can exceed Repositories.Count for a paged request.
/// </summary>
public sealed class GetRepositoriesResult
{
    /// <summary>
    /// The total count of items in the database.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// The repositories in the database.
    /// </summary>
    public List<SecretRepository> Repositories { get; set; }
}
