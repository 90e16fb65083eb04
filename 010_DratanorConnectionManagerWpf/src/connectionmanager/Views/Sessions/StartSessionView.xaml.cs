/*
 * Code-behind for a view shown in a new tab of the main window; it only loads its XAML.
 */
using Dratanor.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", OpenNewTab = true)]
    public partial class StartSessionView : MvxWpfView
    {
        public StartSessionView()
        {
            InitializeComponent();
        }
    }
}
