/*
 * Feeds the names of installed System.Drawing font families to font pickers. With a "bulkEdit"
 * parameter it appends every non-blank family name to the bound StringContainer collection and
 * returns that collection. Otherwise it builds a list of names and returns either the list or, for
 * "index", the default position.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Dratanor.ConnectionManager.Wpf.Converters
{
    public class FontsToSelectedIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var typeParameter = parameter as string;
            // Contains, not equality, so any parameter that includes "bulkEdit" takes this path.
            if ((typeParameter != null && typeParameter.Contains("bulkEdit")))
            {
                var fontFamily = value as MvxObservableCollection<StringContainer>;
                FontFamily.Families.ToList().ForEach(f => {
                    if (!String.IsNullOrWhiteSpace(f.Name))
                    {
                        // The bound collection is changed in place, so its observers are notified
                        // of each added name.
                        fontFamily.Add(new StringContainer(f.Name));
                    }
                });
               
                return fontFamily;
            }
            else
            {
                List<string> roles = new List<string>();

                foreach (FontFamily ff in FontFamily.Families)
                {
                    if (!String.IsNullOrWhiteSpace(ff.Name))
                    {
                        roles.Add(ff.Name);
                    }
                }

                if ((typeParameter != null && typeParameter == "index"))
                {
                    int fontIndex = 0;
                    // IndexOf returns -1 when "Courier New" is not installed; that case, like a
                    // match at position 0, yields 0.
                    fontIndex = roles.IndexOf("Courier New");
                    if (fontIndex > 0)
                    {
                        return fontIndex;
                    }
                    else
                    {
                        return 0;
                    }

                }
                return roles;
            }
        }

        /// <summary>
        /// Identity: the value is passed back unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
