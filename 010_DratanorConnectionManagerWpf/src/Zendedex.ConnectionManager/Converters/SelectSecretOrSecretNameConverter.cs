/*
 * Produces the text for selecting a secret. When the parameter contains "placeHolder", the value
 * is a BulkValue, and the converter returns its value, else its placeholder, else a fixed
 * localized prompt. Otherwise, a non-blank string value is returned as is, and a blank one is
 * replaced by prompt text looked up under the parameter as localization namespace.
 */
using Dratanor.ConnectionManager.Common.Models.Security;
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;
namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SelectSecretOrSecretNameConverter : IValueConverter
    {

        /// <summary>
        /// Resolved once at type initialization, so ILocalization must be registered with the
        /// MvvmCross IoC container beforehand.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parameter must be non-null, since ToString is called on it. The Contains check is
            // case-sensitive.
            if (parameter.ToString().Contains("placeHolder"))
            {
                // In this mode, value must be a BulkValue<SecretServerCredentials, string>, since
                // val is dereferenced without a null check.
                BulkValue<SecretServerCredentials, string> val = value as BulkValue<SecretServerCredentials, string>;
                if (val.Value == null)
                {
                    if (string.IsNullOrWhiteSpace(val.PlaceHolder))
                    {
                        return localization.GetText("BulkEditSshSecretsDialogViewModel", "Button_SelectSecret");
                    }
                    else
                    {
                        return val.PlaceHolder;
                    }
                }
                else {
                    // Returns the Value object itself rather than a string.
                    return val.Value;
                }
            }
            else
            {
                string val = "";
                if (!string.IsNullOrWhiteSpace(value as string))
                {
                    val = value as string;
                } else
                {
                    // Example: a blank value with parameter "SomeViewModel" returns
                    // GetText("SomeViewModel", "Button_SelectSecret"). A non-string parameter
                    // leaves the empty string.
                    string secretNameTest = parameter as string;
                    if (secretNameTest != null)
                        val = localization.GetText(secretNameTest, "Button_SelectSecret");
                }
                return val;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
