/*
 * Picks the foreground brush for the checkout timer text. It switches from
 * FilledButtonForegroundActive to CautionTextColor under the same remaining-time rule as the timer
 * background converter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CheckoutTimerForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var solidColorBrush = (SolidColorBrush)Application.Current.TryFindResource("FilledButtonForegroundActive");
            if (value != null)
            {
                var secret = value as SecretServerSecretViewModel;
                // Any value other than a secret view model with SecretData keeps the default
                // brush.
                if (secret != null && secret.SecretData != null 
                    && secret.SecretData.RemainingTimeWarningMinuteMarker >= secret.SecretData.CheckOutMinutesRemaining)
                {
                    solidColorBrush = (SolidColorBrush)Application.Current.TryFindResource("CautionTextColor");
                }
            }

            return solidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported.
            throw new NotImplementedException();
        }
    }
}
