using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>The explorer grid: a DataGrid whose rows are CustomDataGridRow (the views handle clicks per row).</summary>
    public class CustomDataGrid : DataGrid
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomDataGridRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomDataGridRow;
        }
    }

    public class CustomDataGridRow : DataGridRow
    {
    }

    /// <summary>
    /// The column chooser of the explorer grids: one check box per column filter; a click selects or deselects the
    /// column and asks the view (its DataContext, an IColumnFilter) to update its columns.
    /// </summary>
    public class ColumnFilterControl : UserControl
    {
        private readonly StackPanel panel = new StackPanel();

        public ColumnFilterControl()
        {
            Content = panel;
        }

        public void SetColumnsList(List<ColumnDefinitionFilter> filters)
        {
            panel.Children.Clear();
            foreach (var filter in filters)
            {
                var checkBox = new CheckBox
                {
                    Content = filter.ColumnDefinition?.DisplayName,
                    IsChecked = filter.IsSelected,
                    Tag = filter
                };
                checkBox.Click += CheckBox_Click;
                panel.Children.Add(checkBox);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            ((ColumnDefinitionFilter)checkBox.Tag).IsSelected = checkBox.IsChecked == true;
            (DataContext as IColumnFilter)?.UpdateColumns();
        }
    }
}
