/*
 * Picks a launcher icon for a SecretType value in WPF bindings. Convert looks up a string in the
 * application resource dictionary by key, parses it as a URI and loads it into a BitmapImage.
 * ConvertBack passes the value through unchanged, so the binding is effectively one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dratanor.ConnectionManager.Common.Constants;
namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SecretTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns this empty BitmapImage, so the bound image shows nothing
            // instead of failing.
            BitmapImage img = new BitmapImage();
            if (value != null)
            {
                // Unboxing expects a boxed SecretType. Each resource key must exist and hold an
                // absolute URI string, or the ToString or Uri call throws.
                switch ((SecretType)value)
                {
                    case SecretType.Rdp:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["rdpLauncher"].ToString()));
                        break;
                    case SecretType.Ssh:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["sshLauncher"].ToString()));
                        break;
                    case SecretType.Web:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["webLauncher"].ToString()));
                        break;
                    // ProtocolHandlerSecret, ExternalApplication and any unlisted SecretType all
                    // resolve to the same processLauncher icon.
                    case SecretType.ProtocolHandlerSecret:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["processLauncher"].ToString()));
                        break;
                    case SecretType.ExternalApplication:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["processLauncher"].ToString()));
                        break;
                    default:
                        img = new BitmapImage(new Uri(System.Windows.Application.Current.Resources["processLauncher"].ToString()));
                        break;
                }
            }
            return img;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
