/*
 * Builds the item list for a credentials-type picker in bulk editing. Each CredentialTypeContainer
 * wraps one nullable CredentialsType and shows its localized name, or "Keep" for null. The
 * converter lists every enum value and puts a Keep entry first when the bulk value holds no type.
 * ConvertBack turns the selected entry's text back into the enum through the same localization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Common.Models.Security;
using MvvmCross;
using Dratanor.ConnectionManager.Core.Localization;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CredentialTypeContainer
    {
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        /// <summary>
        /// Each container gets its own enum localization from the shared static service.
        /// </summary>
        private IEnumLocalization<CredentialsType> enumLocalization = localization.GetEnumLocalization<CredentialsType>();

        public CredentialTypeContainer(CredentialsType? type)
        {
            CredentialsType = type;
        }

        public CredentialsType? CredentialsType { get; set; }

        public string Header
        {
            get
            {
                if (CredentialsType.HasValue)
                {
                    return enumLocalization.ValueToLocalizedString(CredentialsType.Value);
                }
                else
                {
                    return "Keep";
                }
            }
        }

        /// <summary>
        /// Returning Header means that controls which show items as text display the localized
        /// name, and ConvertBack receives that name.
        /// </summary>
        public override string ToString()
        {
            return Header;
        }
    }

    public class CredentialsTypeToListConverter : IValueConverter
    {
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a BulkValue<Credentials, CredentialsType?>, because its Value is
            // read below without a null check.
            BulkValue<Credentials, CredentialsType?> bulkCredentialsType = value as BulkValue<Credentials, CredentialsType?>;
            
            List<CredentialTypeContainer> credentialTypeContainers = new List<CredentialTypeContainer>();
            
            foreach (CredentialsType? v in Enum.GetValues(typeof(CredentialsType)))
            {
                credentialTypeContainers.Add(new CredentialTypeContainer(v));
            }

            if (!bulkCredentialsType.Value.HasValue)
            {
                // Inserted at index 0 so the Keep entry comes before the enum values.
                credentialTypeContainers.Insert(0, new CredentialTypeContainer(null));
            }

            return credentialTypeContainers;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumLocalization<CredentialsType> enumLocalization = localization.GetEnumLocalization<CredentialsType>();
            if (value != null)
            {
                // The value's text, normally the Header of the chosen container, is mapped back
                // through LocalizedStringToValue.
                return enumLocalization.LocalizedStringToValue(value.ToString());
            }

            return null;
        }
    }
}
