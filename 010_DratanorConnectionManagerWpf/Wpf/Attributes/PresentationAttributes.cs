using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Attributes
{
    /// <summary>
    /// A content view shown in the main window or in the window named by WindowIdentifier (AppPresenter.GetTargetContentControl).
    /// </summary>
    public class ContentPresentationAttribute : MvxContentPresentationAttribute
    {
        public bool ShowInMainWindow { get; set; }
    }

    /// <summary>
    /// A view placed in the Grid of the target window whose name is Grid (MasterView in "Master", DetailView in "Detail").
    /// </summary>
    public class GridPresentationAttribute : ContentPresentationAttribute
    {
        public string Grid { get; set; }
    }

    /// <summary>
    /// A view shown as a tab of the tab control named TabControl; a context tab replaces the navigation tab,
    /// OpenNewTab opens a tab even when one for the view model's tag is open.
    /// </summary>
    public class TabPresentationAttribute : ContentPresentationAttribute
    {
        public string TabControl { get; set; }
        public bool ContextTab { get; set; }
        public bool OpenNewTab { get; set; }
    }
}
