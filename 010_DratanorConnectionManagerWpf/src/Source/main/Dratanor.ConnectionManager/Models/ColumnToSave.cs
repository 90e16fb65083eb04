/*
 * Persisted column state; properties left unset keep width 150 and display index -1.
 */
namespace Dratanor.ConnectionManager.Wpf.Models
{
    public class ColumnToSave
    {
        public string UnequalName { get; set; }
        public string DisplayName { get; set; }
        public int DefaultColumnWidth { get; set; } = 150;
        public int DisplayIndex { get; set; } = -1;
    }
}
