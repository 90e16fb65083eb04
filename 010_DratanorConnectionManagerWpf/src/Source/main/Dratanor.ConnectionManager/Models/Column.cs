/*
 * Holds the WPF copy of a column definition: names, display type, widths and the hide and sort
 * flags. A call with only a definition binds to the first constructor, which also seeds
 * MinColumnWidth from the default width and leaves DisplayIndex at 0. Passing an index selects the
 * second constructor, which copies the definition's own minimum width and stores the index.
 */
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using System.Linq;

namespace Dratanor.ConnectionManager.Wpf.Models
{
    public class Column
    {
        /// <summary>
        /// Construct a Wpf column from a common column definition.
        /// </summary>
        /// <param name="columnDefinition">A common column definition</param>
        public Column(ColumnDefinition columnDefinition)
        {
            //Parse the properties from ColumnDefinition to Column
            UnequalName = columnDefinition.UnequalName;
            DisplayName = columnDefinition.DisplayName;
            InternalName = columnDefinition.InternalName;
            DisplayType = columnDefinition.DisplayType;
            // Both widths start equal here, taken from DefaultColumnWidth.
            MinColumnWidth = columnDefinition.DefaultColumnWidth;
            DefaultColumnWidth = columnDefinition.DefaultColumnWidth;
            CanBeHidden = columnDefinition.CanBeHidden;
            CanBeSorted = columnDefinition.CanBeSorted;
        }

        /// <summary>
        /// The optional index applies only when passed explicitly, since a one-argument call
        /// resolves to the constructor above without optional parameters.
        /// </summary>
        public Column(ColumnDefinition columnDefinition, int index = -1)
        {
            //Parse the properties from ColumnDefinition to Column
            UnequalName = columnDefinition.UnequalName;
            DisplayName = columnDefinition.DisplayName;
            InternalName = columnDefinition.InternalName;
            DisplayType = columnDefinition.DisplayType;
            MinColumnWidth = columnDefinition.MinColumnWidth;
            DefaultColumnWidth = columnDefinition.DefaultColumnWidth;
            CanBeHidden = columnDefinition.CanBeHidden;
            CanBeSorted = columnDefinition.CanBeSorted;
            DisplayIndex = index;
        }

        public string UnequalName { get; set; }
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        public ColumnDisplayType DisplayType { get; set; }
        public int MinColumnWidth { get; set; }
        public int DefaultColumnWidth { get; set; }
        public bool CanBeHidden { get; set; }
        public bool CanBeSorted { get; set; }
        /// <summary>
        /// Stored as given by the caller; ColumnToSave uses the same -1 default.
        /// </summary>
        public int DisplayIndex { get; set; }
    }

}
