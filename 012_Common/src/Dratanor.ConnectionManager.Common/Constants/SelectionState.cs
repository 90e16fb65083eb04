namespace Dratanor.ConnectionManager.Common.Constants
{
    /// <summary>How many of the listed items are selected (Core's explorer and vault dialog, WPF's SelectionStateToVisibilityConverter).</summary>
    public enum SelectionState
    {
        None,
        NothingSelected,
        Void,
        Indefinite,
        PartiallySelected,
        Full,
        Selected,
    }
}
