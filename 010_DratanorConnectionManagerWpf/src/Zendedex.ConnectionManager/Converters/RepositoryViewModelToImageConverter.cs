/*
 * Picks a navigation icon for a repository view model from URI strings in the application
 * resources. Local repositories get the local-connections icon, locked ones get the locked icon,
 * and the rest get the unlocked icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class RepositoryViewModelToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RepositoryViewModel repometamodel = value as RepositoryViewModel;
            // Anything that is not a RepositoryViewModel, including null, returns this empty
            // BitmapImage.
            BitmapImage img = new BitmapImage();
            bool param = (parameter as string == "Gray");
            if (repometamodel != null)
            {
                // Local is tested before the lock flag, so a local repository gets the
                // local-connections icon regardless of IsLocked.
                if (repometamodel.IsLocalRepository)
                {
                    // Each resource key must exist and hold an absolute URI string, or the
                    // ToString or Uri constructor throws inside the binding.
                    img = param ? new BitmapImage(new Uri(System.Windows.Application.Current.Resources["localConnectionsLeftNav"].ToString())) : new BitmapImage(new Uri(System.Windows.Application.Current.Resources["localConnectionsLeftNav"].ToString()));
                }
                else if (repometamodel.IsLocked)
                {
                    img = param ? new BitmapImage(new Uri(System.Windows.Application.Current.Resources["lockedLeftNav"].ToString())) : new BitmapImage(new Uri(System.Windows.Application.Current.Resources["lockedLeftNav"].ToString()));
                }
                else
                {
                    img = param ? new BitmapImage(new Uri(System.Windows.Application.Current.Resources["unlockedLeftNav"].ToString())) : new BitmapImage(new Uri(System.Windows.Application.Current.Resources["unlockedLeftNav"].ToString()));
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
