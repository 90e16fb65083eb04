/*
 * Subtracts a number parsed from the string parameter from the bound double, only when the bound
 * value is larger. With the parameter "16", 200 becomes 184 and 10 stays 10.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
	public class ActualSizeMinusValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double offset = double.Parse(parameter as string);
			double actualWidth = (double)value;
			if (actualWidth > offset)
			{
				actualWidth -= offset;
			}
			return actualWidth;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value;
		}
	}
}
