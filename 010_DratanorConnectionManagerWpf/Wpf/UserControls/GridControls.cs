using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// The explorer grid: a DataGrid whose rows are CustomDataGridRow (the views handle clicks per row); when it is
    /// scrolled to the end it runs ScrollPagingAction, which loads the next page.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        public CustomDataGrid()
        {
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
        }

        public Action ScrollPagingAction { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CustomDataGridRow();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CustomDataGridRow;
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange > 0 && e.ExtentHeight > 0 && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
                ScrollPagingAction?.Invoke();
        }
    }

    /// <summary>A row of CustomDataGrid; IsMultiSelected follows the item's IsMultiSelected (check box selection).</summary>
    public class CustomDataGridRow : DataGridRow
    {
        public static readonly DependencyProperty IsMultiSelectedProperty =
            DependencyProperty.Register(nameof(IsMultiSelected), typeof(bool), typeof(CustomDataGridRow));

        public CustomDataGridRow()
        {
            SetBinding(IsMultiSelectedProperty, new Binding("IsMultiSelected") { Mode = BindingMode.OneWay });
        }

        public bool IsMultiSelected
        {
            get => (bool)GetValue(IsMultiSelectedProperty);
            set => SetValue(IsMultiSelectedProperty, value);
        }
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
