/*
 * Subtracts the second bound double from the first, but only when the first is larger: 300 and 20
 * give 280, while 10 and 20 give 10. Any cast or index failure returns 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
	public class ActualSizeMinusMultiValueConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				double offset = (double)values[1];
				double actualWidth = (double)values[0];

				if (actualWidth > offset)
				{
					actualWidth -= offset;
				}
				return actualWidth;
			}
			catch
			{
				return 0;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
