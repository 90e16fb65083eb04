/*
 * Chooses the hint text for a grid operation. When the operation's command can run it shows that
 * operation's localized menu label; otherwise it shows the shared Hint_Text. The parameter names
 * the operation as edit, copy, export, cut or delete, and any other value gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Dratanor.ConnectionManager.Core.Localization;
using MvvmCross;
using MvvmCross.Commands;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class CommandEnabledToHintConverter : IValueConverter
    {
        /// <summary>
        /// Resolved once when the type is initialized, so ILocalization must already be registered
        /// in the MvvmCross container before this converter is first used.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var guiOperation = parameter as string;
            var result = string.Empty;
            var command = value as IMvxCommand;
            // A value that is not an IMvxCommand gives null here. The == true tests treat null
            // like a disabled command, so the hint text is shown.
            bool? commandEnabled = command?.CanExecute();

            switch (guiOperation)
            {
                case "edit":
                    result = commandEnabled == true ? localization.GetText("ExplorerViewModel", "GridMenuItem_Edit") : localization.GetText("ExplorerViewModel", "Hint_Text");
                    break;
                case "copy":
                    result = commandEnabled == true ? localization.GetText("ExplorerViewModel", "GridMenuItem_Copy") : localization.GetText("ExplorerViewModel", "Hint_Text");
                    break;
                case "export":
                    result = commandEnabled == true ? localization.GetText("ExplorerViewModel", "GridMenuItem_Export") : localization.GetText("ExplorerViewModel", "Hint_Text");
                    break;
                case "cut":
                    result = commandEnabled == true ? localization.GetText("ExplorerViewModel", "GridMenuItem_Cut") : localization.GetText("ExplorerViewModel", "Hint_Text");
                    break;
                case "delete":
                    result = commandEnabled == true ? localization.GetText("ExplorerViewModel", "GridMenuItem_Delete") : localization.GetText("ExplorerViewModel", "Hint_Text");
                    break;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
