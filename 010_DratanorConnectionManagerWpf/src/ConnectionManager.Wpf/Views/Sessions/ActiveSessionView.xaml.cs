/*
 * A WPF view for an active session, tagged for tab presentation in the main window's AppTabs
 * control, whose code only loads its XAML.
 */
using System.Windows;
using Dratanor.ConnectionManager.Wpf.Attributes;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.Views.Sessions
{
    /// <summary>
    /// Interaction logic for ActiveSessionView.xaml
    /// </summary>
    [TabPresentation(TabControl = "AppTabs", OpenNewTab = false, ShowInMainWindow = true)]
    public partial class ActiveSessionView : MvxWpfView
    {
        public ActiveSessionView()
        {
            InitializeComponent();
        }
    }
}
