/*
 * Code-behind for a folder detail view that only loads its XAML; its tab presentation attribute
 * names the main window's AppTabs control and sets OpenNewTab to false.
 */
using Dratanor.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", ContextTab = true, OpenNewTab = false)]
    public partial class FolderDetailView : MvxWpfView
    {
        public FolderDetailView()
        {
            this.InitializeComponent();
        }
    }
}
