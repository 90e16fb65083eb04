using Dratanor.ConnectionManager.Common.Constants;
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Common.Models;

/// <summary>
/// Same paging shape as GetEntitiesRequest. SecretRepositoryType is a public field, not a property,
/// and is nullable so it may stay unset.
/// </summary>
public class GetRepositoriesRequest
{
    /// <summary>
    /// The number of rows to skip before retrieving.
    /// </summary>
    public int Offset { get; set; }

    /// <summary>
    /// The total number of items to retrieve.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// The sort direction, ascending or descending.
    /// </summary>
    public ListSortDirection SortDirection { get; set; }

    /// <summary>
    ///     The Repository Type.
    /// </summary>
    public SecretRepositoryType? SecretRepositoryType;
    /// <summary>
    /// Text to filter on.
    /// </summary>
    public string FilterText { get; set; }

    /// <summary>
    /// The Column to sort upon.
    /// </summary>
    public string SortColumn { get; set; }
}
