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
		private static ILocalization localization;

        public AccessSecretErrorToTextSourceConverter()
		{
			if(localization == null)
            {
				localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
			}
		}

        private static Dictionary<AccessSecretError, string> ButtonContentKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.CheckOutWithComment, "Property_CheckOutEnterCommentButton" },
            { AccessSecretError.NotCheckedOut, "Property_CheckOutButton" },
            { AccessSecretError.QuantumLockedNotTimeDependent, "Property_DoubleLockButton" },
            { AccessSecretError.CheckOutComment, "Property_EnterCommentButton" },
            { AccessSecretError.PasswordChangePendingApprovalNotAllowed, "Property_RequestApproveButton" },
            { AccessSecretError.QuantumApprovalPendingDenied, "Property_CancelButton" },
            { AccessSecretError.RequiresMfaSession, "Property_Challenge"}
        };

        private static Dictionary<AccessSecretError, string> PrimaryErrorMessageKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.CheckOutWithComment, "Property_CheckOutEnterCommentMessage" },
            { AccessSecretError.QuantumLockedNotTimeDependent, "Property_DoubleLockMessage" },
            { AccessSecretError.CheckOutComment, "Property_EnterCommentMessage" },
            { AccessSecretError.PasswordChangePendingApprovalNotAllowed, "Property_RequestApproveMessage" },
            { AccessSecretError.QuantumApprovalPendingDenied, "Property_RequestApproveMessage" },
            { AccessSecretError.RequiresMfaSession, "Property_SecretAccessMfaRequiredMessage" },
            { AccessSecretError.CheckedOut, "Property_CheckedOutTitle" },
            { AccessSecretError.Inactive, "Property_SecretInactiveTitle" }
        };

        private static Dictionary<AccessSecretError, string> SecondaryErrorMessageKeys = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.QuantumApprovalPendingDenied, "Property_RequestWasSentMessage"},
            { AccessSecretError.CheckedOut, "Property_CheckedOutMessage" },
            { AccessSecretError.Inactive, "Property_SecretInactiveMessage" },
            { AccessSecretError.QuantumLockedUnauthorized, "Property_QuantumLockAccessDenied" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var positionType = parameter.ToString();
            var secret = value as SecretServerSecretViewModel;
            var castedValue = (value as SecretServerSecretViewModel)?.AccessSecretError ?? AccessSecretError.None;

            switch (positionType)
            {
                case "ButtonContent":
                    return ButtonContentKeys.ContainsKey(castedValue) ? localization.GetText(nameof(ExplorerViewModel), ButtonContentKeys[castedValue]) : string.Empty;
                case "PrimaryErrorMessage":
                    if(castedValue == AccessSecretError.NotCheckedOut)
                    {
                        var converter = new CheckoutTextConverter();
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
