/*
 * Shows an element only when the bound credentials have the CredentialsType named by the
 * parameter, or when there are no credentials and the parameter is "None". In every other case,
 * including a null parameter, it stays Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Models.Security;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    internal class CredentialsToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;

            if (parameter is null)
            {
                return visibility;
            }

            string credentialsTypeTxt = parameter as string;

            if (value is Credentials credentials)
            {
                // The parameter is parsed as a member name of the credentials' enum type, and a
                // name that is not a member makes Enum.Parse throw.
                if (Enum.Parse(credentials.CredentialsType.GetType(), credentialsTypeTxt).Equals(credentials.CredentialsType))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return visibility;
                }
            }

            if (value is null && credentialsTypeTxt == "None")
            {
                return Visibility.Visible;
            }

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
