using Dratanor.ConnectionManager.SecretServer.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class AccessSecretErrorToAutomationIdConverter : IValueConverter
    {
        private static Dictionary<AccessSecretError, string> ButtonIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.CheckOutWithComment, "PropertiesPanel.CheckOutEnterCommentButton" },
            { AccessSecretError.NotCheckedOut, "PropertiesPanel.CheckOutButton" },
            { AccessSecretError.QuantumLockedNotTimeDependent, "PropertiesPanel.DoubleLockButton" },
            { AccessSecretError.CheckOutComment, "PropertiesPanel.EnterCommentButton" },
            { AccessSecretError.PasswordChangePendingApprovalNotAllowed, "PropertiesPanel.RequestApproveButton" },
            { AccessSecretError.QuantumApprovalPendingDenied, "PropertiesPanel.CancelButton" },
            { AccessSecretError.RequiresMfaSession, "PropertiesPanel.Challenge" }
        };

        private static Dictionary<AccessSecretError, string> PrimaryMessageIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.NotCheckedOut, "PropertiesPanel.CheckOutMessage" },
            { AccessSecretError.CheckedOut, "PropertiesPanel.CheckOutTitle" }
        };

        private static Dictionary<AccessSecretError, string> SecondaryMessageIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.CheckedOut, "PropertiesPanel.CheckedOutMessage" },
            { AccessSecretError.Inactive, "PropertiesPanel.SecretInactiveMessage" },
            { AccessSecretError.QuantumLockedUnauthorized, "PropertiesPanel.DoubleLockNoAccess" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var positionType = parameter.ToString();
            var castedValue = (AccessSecretError)value;

            switch (positionType)
            {
                case "Button":
                    return ButtonIds.ContainsKey(castedValue) ? ButtonIds[castedValue] : string.Empty;
                case "PrimaryErrorMessage":
                    return PrimaryMessageIds.ContainsKey(castedValue) ? PrimaryMessageIds[castedValue] : string.Empty;
                case "SecondaryErrorMessage":
                    return SecondaryMessageIds.ContainsKey(castedValue) ? SecondaryMessageIds[castedValue] : string.Empty;
            }

            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
