/*
 * Adapts MvvmCross's MvxLanguageConverter for use as a WPF binding converter.
 */
using MvvmCross.Platforms.Wpf.Converters;
using MvvmCross.Localization;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class NativeLanguageConverter : MvxNativeValueConverter<MvxLanguageConverter>
    {
    }
}
