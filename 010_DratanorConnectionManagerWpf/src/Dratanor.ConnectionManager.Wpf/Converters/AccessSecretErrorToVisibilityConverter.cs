using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class AccessSecretErrorToVisibilityConverter : IValueConverter
    {
        private class ErrorProperties
        {
            public bool HasPrimaryMessage { get; }
            public bool HasSecondaryMessage { get; }
            public bool HasActionButton { get; }

            public ErrorProperties(bool hasPrimaryMessage, bool hasSecondaryMessage, bool hasActionButton)
            {
                this.HasPrimaryMessage = hasPrimaryMessage;
                this.HasSecondaryMessage = hasSecondaryMessage;
                this.HasActionButton = hasActionButton;
            }
        }

        private static Dictionary<AccessSecretError, ErrorProperties> VisibleErrors = new Dictionary<AccessSecretError, ErrorProperties>
        {
            { AccessSecretError.CheckOutWithComment, new ErrorProperties(true, false, true) },
            { AccessSecretError.NotCheckedOut, new ErrorProperties(true, false, true) },
            { AccessSecretError.QuantumLockedNotTimeDependent, new ErrorProperties(true, false, true) },
            { AccessSecretError.CheckOutComment, new ErrorProperties(true, false, true) },
            { AccessSecretError.PasswordChangePendingApprovalNotAllowed, new ErrorProperties(true, false, true) },
            { AccessSecretError.QuantumApprovalPendingDenied, new ErrorProperties(true, true, true) },
            { AccessSecretError.CheckedOut, new ErrorProperties(true, true, false) },
            { AccessSecretError.RequiresMfaSession, new ErrorProperties(true, false, true) },
            { AccessSecretError.Inactive, new ErrorProperties(true, true, false) },
            { AccessSecretError.QuantumLockedUnauthorized, new ErrorProperties(false, true, false) },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var positionType = parameter.ToString();
            var secret = value as SecretServerSecretViewModel;
			var castedValue = secret?.AccessSecretError ?? AccessSecretError.None;
            var isCheckedOutByUser = !string.IsNullOrWhiteSpace(secret?.SecretData?.CheckedOutUserDisplayName);

			switch (positionType)
            {
                case "None":
                    return castedValue == AccessSecretError.None ? Visibility.Visible : Visibility.Hidden;
                case "Any":
                    return VisibleErrors.ContainsKey(castedValue) ? Visibility.Visible : Visibility.Hidden;
                case "Button":
                    if (castedValue == AccessSecretError.NotCheckedOut && isCheckedOutByUser)
                    {
                        return Visibility.Collapsed;
                    }
                    return IsErrorVisible(castedValue, (x) => x.HasActionButton);
                case "PrimaryErrorMessage":
                    if (castedValue == AccessSecretError.NotCheckedOut && isCheckedOutByUser)
                    {
                        return Visibility.Collapsed;
                    }
                    return IsErrorVisible(castedValue, (x) => x.HasPrimaryMessage);
                case "SecondaryErrorMessage":
                    return IsErrorVisible(castedValue, (x) => x.HasSecondaryMessage);
                case "CheckoutBorder":
                    return castedValue == AccessSecretError.CheckedOut && isCheckedOutByUser ? Visibility.Visible : Visibility.Collapsed;
                default:
                    return Visibility.Hidden;
            }
            
        }

        private static Visibility IsErrorVisible(AccessSecretError error, Func<ErrorProperties, bool> selector)
        {
			return (VisibleErrors.ContainsKey(error) && selector(VisibleErrors[error])) ? Visibility.Visible : Visibility.Collapsed;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
