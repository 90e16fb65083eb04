/*
 * Persisted form of the same five per-view column lists, as plain lists holding only names, width
 * and display position.
 */
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Wpf.Models
{
    public class ColumnSettingsToSave
    {
        public List<ColumnToSave> LocalStorageColumns { get; set; }
        public List<ColumnToSave> SecretServerColumns { get; set; }
        public List<ColumnToSave> FavoritesColumns { get; set; }
        public List<ColumnToSave> SharedWithMeColumns { get; set; }
        public List<ColumnToSave> RootColumns { get; set; }
        
    }
}
