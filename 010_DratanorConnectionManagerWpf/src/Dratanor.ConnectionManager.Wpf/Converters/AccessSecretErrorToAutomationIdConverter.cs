/*
 * Maps a secret's access error to the UI Automation id of one element on the properties panel. The
 * converter parameter picks the element: the action button, the primary message or the secondary
 * message. Each element has its own lookup table. An error missing from the chosen table, or an
 * unknown parameter, yields an empty string. ConvertBack passes the value through unchanged.
 */
using Dratanor.ConnectionManager.SecretServer.Constants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class AccessSecretErrorToAutomationIdConverter : IValueConverter
    {
        /// <summary>
        /// Ids for the action button. Errors absent here, such as SecretCheckedOut or
        /// SecretInactive, get no button id.
        /// </summary>
        private static Dictionary<AccessSecretError, string> ButtonIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.RequiresCheckoutAndComment, "PropertiesPanel.CheckOutEnterCommentButton" },
            { AccessSecretError.RequiresCheckout, "PropertiesPanel.CheckOutButton" },
            { AccessSecretError.SecretAccessDoubleLock, "PropertiesPanel.DoubleLockButton" },
            { AccessSecretError.ValidateSecretAccessCommentRequired, "PropertiesPanel.EnterCommentButton" },
            { AccessSecretError.SecretAccessApprovalDenied, "PropertiesPanel.RequestApproveButton" },
            { AccessSecretError.SecretAccessApprovalPending, "PropertiesPanel.CancelButton" },
            { AccessSecretError.SecretAccessMfaRequired, "PropertiesPanel.Challenge" }
        };

        /// <summary>
        /// Only two errors have a primary message id. SecretCheckedOut is also in the secondary
        /// table, so both of its message elements get ids.
        /// </summary>
        private static Dictionary<AccessSecretError, string> PrimaryMessageIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.RequiresCheckout, "PropertiesPanel.CheckOutMessage" },
            { AccessSecretError.SecretCheckedOut, "PropertiesPanel.CheckOutTitle" }
        };

        private static Dictionary<AccessSecretError, string> SecondaryMessageIds = new Dictionary<AccessSecretError, string>
        {
            { AccessSecretError.SecretCheckedOut, "PropertiesPanel.CheckedOutMessage" },
            { AccessSecretError.SecretInactive, "PropertiesPanel.SecretInactiveMessage" },
            { AccessSecretError.DoubleLockNoAccess, "PropertiesPanel.DoubleLockNoAccess" }
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be non-null and the value must be a boxed AccessSecretError, or
            // these lines throw.
            var positionType = parameter.ToString();
            var castedValue = (AccessSecretError)value;

            switch (positionType)
            {
                case "Button":
                    // ContainsKey guards the indexer, which would throw KeyNotFoundException for
                    // an unmapped error.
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
