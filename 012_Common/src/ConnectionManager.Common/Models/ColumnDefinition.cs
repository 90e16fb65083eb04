using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Common.Models;

/// <summary>
/// Describes one list column. Widths default to a 100 minimum and a 150 starting width, and columns
/// start hideable but not sortable.
/// </summary>
public sealed class ColumnDefinition
{
    /// <summary>
    /// The unequal name
    /// </summary>
    public string UnequalName { get; set; }

    /// <summary>
    /// The display name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// The internal name
    /// </summary>
    public string InternalName { get; set; }

    /// <summary>
    /// The min column width
    /// </summary>
    public int MinColumnWidth { get; set; } = 100;

    /// <summary>
    /// The default width
    /// </summary>
    public int DefaultColumnWidth { get; set; } = 150;

    /// <summary>
    /// Can this be hidden?
    /// </summary>
    public bool CanBeHidden { get; set; } = true;

    public ColumnDisplayType DisplayType { get; set; }

    /// <summary>
    /// Defaults to false, so each column that should sort must set this explicitly.
    /// </summary>
    public bool CanBeSorted { get; set; }
}
