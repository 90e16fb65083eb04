/*
 * Code-behind for the detail area shown in the main window's "Detail" grid. When loaded, it hands
 * its AppTabs control to MainWindow.SetHeaderTabs, if its window is a MainWindow. Tab changes set
 * Selected on the ITabViewModel behind each tab's content. The mouse wheel scrolls the
 * ScrollViewer sideways, and double-clicking a line button jumps to that end.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Wpf.Attributes;
using Dratanor.ConnectionManager.Wpf.Utills;
using MvvmCross.Platforms.Wpf.Views;
using System.Linq;

namespace Dratanor.ConnectionManager.Wpf.Views
{
    [GridPresentation(ShowInMainWindow = true, Grid = "Detail")]
    public partial class DetailView : MvxWpfView
    {
        public DetailView()
        {
            InitializeComponent();

            Loaded += DetailView_Loaded;
        }

        private void DetailView_Loaded(object sender, RoutedEventArgs e)
        {
            ((Window.GetWindow(this) as MainWindow))
                ?.SetHeaderTabs(AppTabs);
        }


        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var viewer = (ScrollViewer)sender;
            // A wheel delta of 120 at offset 300 gives 180, so rolling away moves left.
            viewer.ScrollToHorizontalOffset(viewer.HorizontalOffset - e.Delta);
            // Marking the preview event handled keeps the normal wheel scrolling from also
            // running.
            e.Handled = true;
        }

        /// <summary>
        /// Only the first added and first removed TabItem are checked. Content that is not a
        /// FrameworkElement whose DataContext is an ITabViewModel is ignored.
        /// </summary>
        private void AppTabs_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // notify the newly-selected tab that it's getting focus
            if (e.AddedItems?.OfType<TabItem>()
                    .FirstOrDefault()?.Content is FrameworkElement fe &&
                fe.DataContext is ITabViewModel vm)
                vm.Selected = true;

            // notify the de-selected tab that it has lost focus
            if (e.RemovedItems?.OfType<TabItem>()
                    .FirstOrDefault()?.Content is FrameworkElement oldFe &&
                oldFe.DataContext is ITabViewModel oldVm)
                oldVm.Selected = false;
        }

        private void PART_LineLeftButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked button to the nearest ScrollViewer. If
            // none is found, nothing happens.
            if (WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject) is ScrollViewer v)
                v.ScrollToLeftEnd();
        }

        private void PART_LineRightButton_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (WpfUtils.VisualUpwardSearch<ScrollViewer>(sender as DependencyObject) is ScrollViewer v)
                v.ScrollToRightEnd();
        }
    }
}
