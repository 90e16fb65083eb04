/*
 * Maps a SelectionState to visibility for several panels, each named by the parameter string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class SelectionStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string param = parameter as string;
            // Value must be a boxed SelectionState; a null or different type throws on the unbox.
            SelectionState state = (SelectionState)value;

            // stpGeneralInfo shows when nothing is selected, and stpSelectedInfo shows when
            // something is. "collapse" shows only with no selection, and "show" shows only with
            // one.
            if (state == SelectionState.NothingSelected && param == "stpGeneralInfo")
                return Visibility.Visible;
            if (state != SelectionState.NothingSelected && param == "stpSelectedInfo")
                return Visibility.Visible;

            if (state != SelectionState.NothingSelected && param == "collapse")
                return Visibility.Collapsed;

            if (state == SelectionState.NothingSelected && param == "collapse")
                return Visibility.Visible;

            if (state != SelectionState.NothingSelected && param == "show")
                return Visibility.Visible;

            if (state == SelectionState.NothingSelected && param == "show")
                return Visibility.Collapsed;



            // Every unmatched case returns Hidden, not Collapsed. For example, stpGeneralInfo with
            // a selection stays invisible but keeps its layout space.
            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
