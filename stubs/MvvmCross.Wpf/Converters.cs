// Stand-in for MvvmCross value converters as the WPF program uses them: IMvxValueConverter, the language converter
// (a view model's TextSource plus a key gives the localized text) and MvxNativeValueConverter, which makes an
// MvvmCross converter usable as a WPF IValueConverter.
using System;
using System.Globalization;
using System.Windows.Data;
using MvvmCross.Converters;
using MvvmCross.Localization;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.Localization
{
    public class MvxLanguageConverter : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not IMvxLanguageBinder binder || parameter == null)
                return null;
            return binder.GetText(parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

namespace MvvmCross.Platforms.Wpf.Converters
{
    public class MvxNativeValueConverter<TMvxValueConverter> : IValueConverter
        where TMvxValueConverter : IMvxValueConverter, new()
    {
        private readonly TMvxValueConverter wrapped = new TMvxValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return wrapped.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return wrapped.ConvertBack(value, targetType, parameter, culture);
        }
    }
}
