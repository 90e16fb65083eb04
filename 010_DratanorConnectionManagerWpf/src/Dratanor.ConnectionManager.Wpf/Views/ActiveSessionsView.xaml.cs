/*
 * Code-behind for the active sessions view, shown as a context tab in the main window's AppTabs
 * with OpenNewTab off.
 */
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [TabPresentation(ShowInMainWindow = true, ContextTab = true, TabControl = "AppTabs", OpenNewTab = false)]
    public partial class ActiveSessionsView : MvxWpfView
    {
        public ActiveSessionsView()
        {
            InitializeComponent();
        }
    }
}
