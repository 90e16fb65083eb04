/*
 * Picks a repository icon for a multi-binding from pack URIs of embedded images. Only the first
 * bound value is read, and it must be a RepositoryViewModel for an icon to load; otherwise an
 * empty BitmapImage is returned. ConvertBack throws NotSupportedException, so the binding must be
 * one-way.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryLockedToIconMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage img = new BitmapImage();
            // The values array must hold at least one element, since index 0 is read without a
            // length check.
            RepositoryViewModel rvm = values[0] as RepositoryViewModel;
            // Only the exact, case-sensitive parameter "Gray" selects the gray image set; any
            // other or missing parameter selects the normal set.
            bool param = (parameter as string == "Gray");
            if (rvm != null)
            {
                // Local is tested before the lock flag, so a local repository gets the
                // local-connections icon whatever IsLocked holds.
                if (rvm.IsLocalRepository)
                {
                    img = param ? new BitmapImage(new Uri("pack://application:,,,/Resources/Images/LocalConnections_gray_13x20.png")) : new BitmapImage(new Uri("pack://application:,,,/Resources/Images/local_connections_12x18.png"));
                }
                else if (rvm.IsLocked)
                {
                    img = param ? new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Locked_gray72x72.png")) : new BitmapImage(new Uri("pack://application:,,,/Resources/Images/locked_24x24.png"));
                }
                else
                {
                    img = param ? new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Unlocked_gray_72x72.png")) : new BitmapImage(new Uri("pack://application:,,,/Resources/Images/unlocked_24x24.png"));
                }

                return img;
            }
            return img;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
