/*
 * Collapsible side panel hosted in column 2 of its parent Grid. It starts collapsed, with its
 * border removed from its inner grid. ShowPropertiesPanel re-adds the border, restores the saved
 * width from settings and subscribes to parent resizes; HidePropertiesPanel undoes each of these
 * steps. While the panel is shown, column 0 limits are recomputed on every parent resize so the
 * panel stays within its own min and max width. Width changes are saved to settings.
 */
using Dratanor.ConnectionManager.Wpf.Properties;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    using System.CodeDom.Compiler;
    using System.Windows.Controls;

    /// <summary>
    /// Logika interakcji dla klasy PropertiesPanelControl.xaml
    /// </summary>
    public partial class PropertiesPanelControl : UserControl
    {
        private static double propertiesPanelMargin = 15;

        public PropertiesPanelControl()
        {
            InitializeComponent();
            this.Visibility = Visibility.Collapsed;
            grd_properties.Children.Remove(brd_properties);
        }

        /// <summary>
        /// Null when the parent is not a Grid, in which case the show and hide methods fail. The
        /// parent also needs at least three column definitions.
        /// </summary>
        private Grid mainGrid
        {
            get
            {
                return this.Parent as Grid;
            }
        }


        public void ShowPropertiesPanel()
        {
            if (this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
                this.mainGrid.SizeChanged += MainGrid_SizeChanged;
                this.mainGrid.ColumnDefinitions[2].Width = new GridLength(Settings.Default.PropertiesPanelWidth);
                this.mainGrid.ColumnDefinitions[2].MaxWidth = grd_properties.MaxWidth;
                this.mainGrid.ColumnDefinitions[2].MinWidth = grd_properties.MinWidth;
                grd_properties.Children.Add(this.brd_properties);
                // Runs the resize handler once so the column 0 limits apply immediately, not only
                // after the next resize.
                MainGrid_SizeChanged(null, null);
            }
        }

        private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: with a parent 1000 wide and panel limits of 200 to 600, column 0 may range
            // from 390 to 790. Max(0, …) keeps the limits non-negative in narrow windows.
            this.mainGrid.ColumnDefinitions[0].MaxWidth = System.Math.Max(0, mainGrid.ActualWidth - this.grd_properties.MinWidth - 10);
            this.mainGrid.ColumnDefinitions[0].MinWidth = System.Math.Max(0, mainGrid.ActualWidth - this.grd_properties.MaxWidth - 10);
        }

        public void HidePropertiesPanel()
        {
            if (this.Visibility != Visibility.Collapsed)
            {
                // Unsubscribes first so a later resize cannot reapply column 0 limits while the
                // panel is hidden.
                this.mainGrid.SizeChanged -= MainGrid_SizeChanged;

                this.mainGrid.ColumnDefinitions[0].MaxWidth = double.PositiveInfinity;
                this.mainGrid.ColumnDefinitions[0].MinWidth = 150;
                this.mainGrid.ColumnDefinitions[2].MinWidth = 0;
                this.mainGrid.ColumnDefinitions[2].Width = new GridLength(0);

                this.Visibility = Visibility.Collapsed;
                grd_properties.Children.Remove(brd_properties);
            }
        }

        private void grd_properties_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // Saves this control's ActualWidth. The Visible check skips saving while
                // collapsed, so the zero width set on hide does not replace the stored width.
                Settings.Default.PropertiesPanelWidth = this.ActualWidth;
                Settings.Default.Save();
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            HidePropertiesPanel();
        }
    }
}
