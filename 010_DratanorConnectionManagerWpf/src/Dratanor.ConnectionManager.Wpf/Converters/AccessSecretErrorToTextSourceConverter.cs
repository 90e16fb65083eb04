/*
 * Produces localized text for the access-error panel of a secret view model: the button caption,
 * the primary message or the secondary message, picked by the converter parameter. Each position
 * has a table from AccessSecretError to a resource key. The key is resolved through the shared
 * ILocalization under the ExplorerViewModel section name. The primary message for RequiresCheckout
 * is the exception: its text comes from CheckoutTextConverter, using the secret itself. Unmapped
 * errors and unknown parameters yield an empty string.
 */
using MvvmCross;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class AccessSecretErrorToTextSourceConverter : IValueConverter
    {
		/// <summary>
		/// Static, so the first instance resolves it from the MvvmCross IoC container and every
		/// later instance shares it. The container must already hold an ILocalization singleton
		/// when the first converter is built.
		/// </summary>
		private static ILocalization localization;

        public AccessSecretErrorToTextSourceConverter()
		{
			if(localization == null)
            {
				localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
			}
		}

        /// <summary>
        /// Holds the same seven errors as the automation-id button table, so a caption exists
        /// wherever a button id does.
        /// </summary>
        private static Dictionary<AccessSecretError, string> ButtonContentKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.RequiresCheckoutAndComment, "Property_CheckOutEnterCommentButton" },
            { AccessSecretError.RequiresCheckout, "Property_CheckOutButton" },
            { AccessSecretError.SecretAccessDoubleLock, "Property_DoubleLockButton" },
            { AccessSecretError.ValidateSecretAccessCommentRequired, "Property_EnterCommentButton" },
            { AccessSecretError.SecretAccessApprovalDenied, "Property_RequestApproveButton" },
            { AccessSecretError.SecretAccessApprovalPending, "Property_CancelButton" },
            { AccessSecretError.SecretAccessMfaRequired, "Property_Challenge"}
        };

        /// <summary>
        /// ApprovalDenied and ApprovalPending share one message key. RequiresCheckout is absent
        /// because Convert handles it separately.
        /// </summary>
        private static Dictionary<AccessSecretError, string> PrimaryErrorMessageKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.RequiresCheckoutAndComment, "Property_CheckOutEnterCommentMessage" },
            { AccessSecretError.SecretAccessDoubleLock, "Property_DoubleLockMessage" },
            { AccessSecretError.ValidateSecretAccessCommentRequired, "Property_EnterCommentMessage" },
            { AccessSecretError.SecretAccessApprovalDenied, "Property_RequestApproveMessage" },
            { AccessSecretError.SecretAccessApprovalPending, "Property_RequestApproveMessage" },
            { AccessSecretError.SecretAccessMfaRequired, "Property_SecretAccessMfaRequiredMessage" },
            { AccessSecretError.SecretCheckedOut, "Property_CheckedOutTitle" },
            { AccessSecretError.SecretInactive, "Property_SecretInactiveTitle" }
        };

        /// <summary>
        /// ApprovalPending gets a second line here on top of its shared primary message.
        /// </summary>
        private static Dictionary<AccessSecretError, string> SecondaryErrorMessageKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.SecretAccessApprovalPending, "Property_RequestWasSentMessage"},
            { AccessSecretError.SecretCheckedOut, "Property_CheckedOutMessage" },
            { AccessSecretError.SecretInactive, "Property_SecretInactiveMessage" },
            { AccessSecretError.DoubleLockNoAccess, "Property_QuantumLockAccessDenied" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var positionType = parameter.ToString();
            var secret = value as SecretServerSecretViewModel;
            // Anything that is not a SecretServerSecretViewModel, including null, becomes
            // AccessSecretError.None. No table holds None, so every position then yields an empty
            // string.
            var castedValue = (value as SecretServerSecretViewModel)?.AccessSecretError ?? AccessSecretError.None;

            switch (positionType)
            {
                case "ButtonContent":
                    return ButtonContentKeys.ContainsKey(castedValue) ? localization.GetText(nameof(ExplorerViewModel), ButtonContentKeys[castedValue]) : string.Empty;
                case "PrimaryErrorMessage":
                    if(castedValue == AccessSecretError.RequiresCheckout)
                    {
                        var converter = new CheckoutTextConverter();
                        // Passes the whole secret to CheckoutTextConverter with the parameter
                        // "checkout", so that converter can read more than the error. It uses
                        // CultureInfo.DefaultThreadCurrentUICulture rather than the culture passed
                        // to this method.
                        return converter.Convert(secret, typeof(string), "checkout", CultureInfo.DefaultThreadCurrentUICulture);
                    } 
                    else
                    {
                        return PrimaryErrorMessageKeys.ContainsKey(castedValue) ? localization.GetText(nameof(ExplorerViewModel), PrimaryErrorMessageKeys[castedValue]) : string.Empty;
                    }
                    
                case "SecondaryErrorMessage":
                    return SecondaryErrorMessageKeys.ContainsKey(castedValue) ? localization.GetText(nameof(ExplorerViewModel), SecondaryErrorMessageKeys[castedValue]) : string.Empty;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
