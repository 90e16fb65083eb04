using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>Shows an enum value as its localized text (Core's enum localization) and reads it back.</summary>
    public class EnumToLocalizedStringConverter<TEnum> : IValueConverter
        where TEnum : struct
    {
        private static IEnumLocalization<TEnum> EnumLocalization =>
            Mvx.IoCProvider.GetSingleton<ILocalization>().GetEnumLocalization<TEnum>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is TEnum enumValue ? EnumLocalization.ValueToLocalizedString(enumValue) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string text ? EnumLocalization.LocalizedStringToValue(text) : value;
        }
    }
}
