/*
 * Stores the bound value as an IColumnFilter, or null if it is not one, and returns a fixed width
 * of 300 for any input. ConvertBack gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.Wpf.Models;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ColumnActualWidthToSettingsConverter : IValueConverter
    {
        private IColumnFilter columnFilter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            columnFilter = value as IColumnFilter;
            return 300;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
