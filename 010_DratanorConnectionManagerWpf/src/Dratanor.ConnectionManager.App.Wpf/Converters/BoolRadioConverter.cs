/*
 * Converts a bool into a radio button's checked state, and flips it when Inverse is set.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class BoolRadioConverter : IValueConverter
    {
        public bool Inverse { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a bool value, so null or any other type throws.
            bool checkValue = (bool)value;
            return Inverse ? !checkValue : checkValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked button gives null instead of a bool. A checked one gives true, or false
            // when Inverse is set.
            if (!(bool)value)
            {
                return null;
            }

            return !Inverse;
        }
    }
}
