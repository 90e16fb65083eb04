using System;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Boolean converter for the Icon index radio buttons
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With the "Unset" parameter, the radio button is checked exactly when the bound value
            // is null.
            if (value == null && (parameter as string) == "Unset")
                return true;
            if (value != null && (parameter as string) == "Unset")
                return false;
            if (value == null || parameter == null)
                return DependencyProperty.UnsetValue;

            string checkValue = parameter as string;

            // A value that is not a defined member, such as a number outside the enum or a flag
            // combination, yields UnsetValue.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // Enum.Parse throws if the parameter is not a member name or number of the value's
            // enum.
            return Enum.Parse(value.GetType(), checkValue).Equals(value);
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return DependencyProperty.UnsetValue;
            // An unchecked radio button leaves the source untouched; only the checked one writes
            // its enum value.
            if (value is bool && !(bool)value)
                return Binding.DoNothing;

            string useValue = parameter as string;
            // Every Nullable target type is parsed as AudioResources, whatever its underlying
            // enum.
            if (targetType.Name.Contains("Nullable"))
            {
                return Enum.Parse(typeof(AudioResources), useValue);
            }

            return Enum.Parse(targetType, useValue);
        }
    }
}
