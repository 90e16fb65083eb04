/*
 * Turns image bytes into a frozen BitmapImage for binding. Anything that is not a byte array gives
 * null, and ConvertBack passes values through unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class ByteArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is byte[] bytes))
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            byte[] byteValue = (byte[])value;

            if (byteValue != null)
            {
                image = LoadImage(byteValue);
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private static BitmapImage LoadImage(byte[] imageData)
        {
            // An empty array gives null rather than an empty bitmap.
            if (imageData == null || imageData.Length == 0)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad makes EndInit read the whole stream at once, so the MemoryStream can be
                // disposed when the using block ends.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }

            // Freezing makes the bitmap read-only, so it can be used on threads other than the one
            // that created it.
            image.Freeze();
            return image;
        }
    }
}
