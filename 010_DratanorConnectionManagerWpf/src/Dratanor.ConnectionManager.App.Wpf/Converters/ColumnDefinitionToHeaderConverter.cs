/*
 * Finds the column whose definition's UnequalName equals the parameter and returns its DisplayName
 * in upper case, e.g. "Host name" becomes "HOST NAME".
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var calculatedHeader = string.Empty;
            var headerColumnName = parameter as string;
            var columnFilter = value as IColumnFilter;

            // Only the first match is used. No filter list, no match or a null DisplayName leaves
            // the header empty.
            ColumnDefinitionFilter filter = (value as IColumnFilter)?.ColumnDefinitionsFilterList
                ?.FirstOrDefault(c => c.ColumnDefinition?.UnequalName == headerColumnName);

            if (filter != null)
            {
                if (filter.ColumnDefinition?.DisplayName != null)
                {
                    calculatedHeader = filter.ColumnDefinition.DisplayName.ToUpperInvariant();
                }
            }

            return calculatedHeader;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
