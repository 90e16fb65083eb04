/*
 * Shows an element only when the explorer's selected item is a secret with checkout data. The
 * string parameter decides whether a checked-out user name must be present or absent. Any other
 * value or selection stays Hidden.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CheckoutAnotherUserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool showWhenNull = false;
            // A missing or unparsable parameter leaves showWhenNull false.
            bool.TryParse(parameter as string, out showWhenNull);
            var result = Visibility.Hidden;
            if (value is ExplorerViewModelBase memoryStoreItemViewModel)
            {
                // The ^ binds tighter than &&, so it flips only the name test. With parameter
                // "true" the element is Visible when the display name is blank; otherwise it is
                // Visible when the name is set.
                if (memoryStoreItemViewModel.SelectedItem is SecretServerSecretViewModel secretServerSecretViewModel && secretServerSecretViewModel.SecretData != null && !string.IsNullOrWhiteSpace(secretServerSecretViewModel.SecretData.CheckedOutUserDisplayName) ^ showWhenNull)
                {
                    result = Visibility.Visible;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
