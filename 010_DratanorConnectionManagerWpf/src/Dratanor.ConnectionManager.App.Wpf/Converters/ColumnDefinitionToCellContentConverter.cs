/*
 * Renders one cell of a grid row that is backed by a dictionary. The parameter names the column
 * key, and the entry at that key is turned into display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Utils;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToCellContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = "";
            var path = parameter as string;

            if (value != null)
            {
                var item = value as Dictionary<string, object>;
                // The value must be a Dictionary<string, object> that contains the key, or the
                // cast or the indexer throws. A null entry gives null text.
                stringValue = (value as Dictionary<string, object>)[path]?.ToString();

                var dictItem = item[path];
                // Dates use the Description extension instead of ToString.
                if (dictItem is DateTime date)
                {
                    stringValue = date.Description();
                }

                // In the HeartBeat column the text "Disabled" is shown as an empty cell.
                if (path.Equals("HeartBeat"))
                {
                    if (stringValue != null && stringValue.Equals("Disabled"))
                    {
                        stringValue = string.Empty;
                    }
                }

                dictItem = item[path];
                // This check runs last, so a bool entry's "True" or "False" text is replaced by
                // "Yes" or "No".
                if (dictItem is bool b)
                {
                    stringValue = b ? "Yes" : "No";
                }
            }

            return stringValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
