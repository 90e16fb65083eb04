/*
 * Pairs a Column with a flag that records whether it is selected.
 */
using Dratanor.ConnectionManager.Common.Interfaces;

namespace Dratanor.ConnectionManager.Wpf.Models
{
    public class ColumnDefinitionFilter
    {
        public Column ColumnDefinition { get; set; }
        public bool IsSelected { get; set; }
     }

}
