/*
 * Decides the Visibility of each part of the access-error panel for a secret view model, with the
 * converter parameter naming the part. A table records, for each error, whether it shows a primary
 * message, a secondary message and an action button. Convert checks those flags through
 * IsErrorVisible. Extra rules apply to a RequiresCheckout secret whose checked-out user name is
 * set, and to the checkout border.
 */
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
        /// <summary>
        /// Immutable flags for one error, saying which of the three panel parts it shows.
        /// </summary>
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

        /// <summary>
        /// Errors not listed here, including None, show no error part. For example,
        /// SecretAccessApprovalPending is (true, true, true), so its primary message, secondary
        /// message and button all show, while DoubleLockNoAccess shows only the secondary message.
        /// </summary>
        private static Dictionary<AccessSecretError, ErrorProperties> VisibleErrors = new Dictionary<AccessSecretError, ErrorProperties>
        {
            { AccessSecretError.RequiresCheckoutAndComment, new ErrorProperties(true, false, true) },
            { AccessSecretError.RequiresCheckout, new ErrorProperties(true, false, true) },
            { AccessSecretError.SecretAccessDoubleLock, new ErrorProperties(true, false, true) },
            { AccessSecretError.ValidateSecretAccessCommentRequired, new ErrorProperties(true, false, true) },
            { AccessSecretError.SecretAccessApprovalDenied, new ErrorProperties(true, false, true) },
            { AccessSecretError.SecretAccessApprovalPending, new ErrorProperties(true, true, true) },
            { AccessSecretError.SecretCheckedOut, new ErrorProperties(true, true, false) },
            { AccessSecretError.SecretAccessMfaRequired, new ErrorProperties(true, false, true) },
            { AccessSecretError.SecretInactive, new ErrorProperties(true, true, false) },
            { AccessSecretError.DoubleLockNoAccess, new ErrorProperties(false, true, false) },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var positionType = parameter.ToString();
            var secret = value as SecretServerSecretViewModel;
			var castedValue = secret?.AccessSecretError ?? AccessSecretError.None;
            // True when the secret's data carries a non-blank checked-out user display name. A
            // null secret or null data gives false.
            var isCheckedOutByUser = !string.IsNullOrWhiteSpace(secret?.SecretData?.CheckedOutUserDisplayName);

			switch (positionType)
            {
                // The "None" and "Any" parts and unknown parameters use Hidden, which keeps layout
                // space. The other parts use Collapsed, which gives it up.
                case "None":
                    return castedValue == AccessSecretError.None ? Visibility.Visible : Visibility.Hidden;
                case "Any":
                    return VisibleErrors.ContainsKey(castedValue) ? Visibility.Visible : Visibility.Hidden;
                case "Button":
                    // A RequiresCheckout secret with a checked-out user name collapses its button
                    // and primary message, even though the table marks both as visible.
                    if (castedValue == AccessSecretError.RequiresCheckout && isCheckedOutByUser)
                    {
                        return Visibility.Collapsed;
                    }
                    return IsErrorVisible(castedValue, (x) => x.HasActionButton);
                case "PrimaryErrorMessage":
                    if (castedValue == AccessSecretError.RequiresCheckout && isCheckedOutByUser)
                    {
                        return Visibility.Collapsed;
                    }
                    return IsErrorVisible(castedValue, (x) => x.HasPrimaryMessage);
                case "SecondaryErrorMessage":
                    return IsErrorVisible(castedValue, (x) => x.HasSecondaryMessage);
                case "CheckoutBorder":
                    // The border uses no table flag. It needs SecretCheckedOut together with a set
                    // checked-out user name.
                    return castedValue == AccessSecretError.SecretCheckedOut && isCheckedOutByUser ? Visibility.Visible : Visibility.Collapsed;
                default:
                    return Visibility.Hidden;
            }
            
        }

        /// <summary>
        /// Collapsed when the error is unmapped or the selected flag is false; otherwise Visible.
        /// </summary>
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
