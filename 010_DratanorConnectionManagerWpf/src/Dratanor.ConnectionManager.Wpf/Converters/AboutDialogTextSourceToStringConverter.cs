/*
 * Turns a localization binder into about-dialog text. With the parameter "prefix" it fills in the
 * executing assembly's version in TextBlock_Prefix; otherwise it blanks the placeholder in
 * TextBlock_Version.
 */
using MvvmCross.Localization;
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
	public class AboutDialogTextSourceToStringConverter : IValueConverter
	{
		public const string betaPostfix = "";

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			IMvxLanguageBinder TextSource = value as IMvxLanguageBinder;
			string convertedText = string.Empty;

			if (parameter is string p && p == "prefix")
			{
				// GetText returns a template, and Replace swaps each "{0}" in it for the assembly
				// version string.
				convertedText = TextSource.GetText("TextBlock_Prefix").Replace("{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
			}
			else
			{
				// Any other parameter, including null, takes this branch.
				convertedText = TextSource.GetText("TextBlock_Version").Replace("{0}", string.Empty);
			}

			return convertedText;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
