/*
 * Maps a column index, given as a string parameter, to that column definition's InternalName, for
 * use as a sort member path.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Wpf.Models;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToSortMemberPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var headerColumnName = string.Empty;
            var columnIndex = 0;
            // An unparsable parameter leaves the index at 0, so the first column is used.
            int.TryParse(parameter as string, out columnIndex);

            MvxObservableCollection<ColumnDefinitionFilter> columnDefinitionFilter = (value as IColumnFilter)?.ColumnDefinitionsFilterList;

            // An index out of range, a missing list or a null definition gives an empty string.
            if (columnDefinitionFilter != null && columnIndex >= 0 && columnIndex < columnDefinitionFilter.Count)
            {
                headerColumnName = columnDefinitionFilter[columnIndex].ColumnDefinition?.InternalName ?? string.Empty;
            }

            return headerColumnName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
