/*
 * Formats the localized copied-text toast and passes the bound value as the first format argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CopiedTextSourceConverter : IValueConverter
    {
        private static ILocalization localization;

        public CopiedTextSourceConverter()
        {
            // Resolved on first construction and shared across instances; Convert depends on it
            // being set.
            if (localization == null)
            {
                localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(localization.GetText("ExplorerViewModel", "TextBlock_CopiedTextToast"), value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
