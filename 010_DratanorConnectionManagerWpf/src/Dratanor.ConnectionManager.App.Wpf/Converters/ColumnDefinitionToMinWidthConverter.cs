/*
 * Returns a column's minimum width scaled by 1.5 as a double. The column is looked up by the
 * UnequalName given as the parameter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToMinWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int minWidth = 0;

            if (value != null)
            {
                var headerColumnName = parameter as string;
                var columnFilter = value as IColumnFilter;

                ColumnDefinitionFilter filter = (value as IColumnFilter)?.ColumnDefinitionsFilterList
                    ?.FirstOrDefault(c => c.ColumnDefinition?.UnequalName == headerColumnName);

                if (filter?.ColumnDefinition != null)
                {
                    minWidth = filter.ColumnDefinition.MinColumnWidth;
                }
            }

            // E.g. MinColumnWidth 80 gives 120.0, and a null value or no match gives 0.0.
            return minWidth * 1.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
