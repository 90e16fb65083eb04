/*
 * Registered through its attribute as a context tab in the main window's AppTabs control with
 * OpenNewTab set to false; the code-behind only loads its XAML.
 */
using Dratanor.ConnectionManager.Core.Events;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Helpers;
using Dratanor.ConnectionManager.Wpf.Properties;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [TabPresentation(ShowInMainWindow = true, TabControl = "AppTabs", ContextTab = true, OpenNewTab = false)]
    public partial class RecentConnectionsView : MvxWpfView
    {

        public RecentConnectionsView()
        {
            InitializeComponent();
        }
      
    }
}
