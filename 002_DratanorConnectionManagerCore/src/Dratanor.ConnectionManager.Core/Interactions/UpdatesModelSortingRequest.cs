/*
 * Request payload pairing a sort column name with an ascending or descending direction.
 */
using System.ComponentModel;

namespace Dratanor.ConnectionManager.Core.Interactions;

public sealed class UpdateModelSortingRequest
{
    public string SortColumn { get; set; }
    public ListSortDirection SortDirection { get; set; }
}
