using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross;
using MvvmCross.Commands;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converts IsExpanded properties to Visibility for repository.
    /// </summary>
    public class ExpandCollapseRepositoryToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the specified values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] is the IsExpanded flag and values[1] the item. "Collapse" shows the
            // element while expanded and "Expand" while collapsed. Fewer than two values, a
            // non-bool flag, a non-repository item or any other parameter gives Collapsed.
            Visibility visibility = Visibility.Collapsed;
            var typeParameter = parameter as string;

            if (values.Count() >= 2)
            {
                bool isExpanded;
                var param = values[0];
                if (param is bool)
                {
                    isExpanded = (bool)param;
                    if (values[1] is RepositoryViewModel)
                    {
                        if ((isExpanded && typeParameter == "Collapse")
                            || (!isExpanded && typeParameter == "Expand"))
                        {
                            visibility = Visibility.Visible;
                        }
                    }
                }
            }

            return visibility;
        }


        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding throws here.
            throw new NotImplementedException();
        }
    }
}
