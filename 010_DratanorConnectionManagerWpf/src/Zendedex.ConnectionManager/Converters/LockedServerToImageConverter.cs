/*
 * Turns a boolean lock flag into the locked or unlocked navigation icon, loaded from URI strings
 * in the application resources.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class LockedServerToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage img = new BitmapImage();
            // A null value yields an empty BitmapImage. Any non-null value must be a boxed bool,
            // so that true gives lockedLeftNav and false gives unlockedLeftNav.
            if (value != null)
            {
                if ((bool)value)
                {
                    img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["lockedLeftNav"].ToString()));
                }
                else
                {
                    img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["unlockedLeftNav"].ToString()));
                }
                return img;
            }
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
