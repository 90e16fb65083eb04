/*
 * Groups observable lists of selectable columns, one list for each view named by its property, so
 * that bindings are notified when items are added or removed.
 */
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Wpf.Models
{
    public class ColumnDefinitionSettings
    {
        public MvxObservableCollection<ColumnDefinitionFilter> LocalStorageColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> SecretServerColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> FavoritesColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> SharedWithMeColumns { get; set; }
        public MvxObservableCollection<ColumnDefinitionFilter> RootColumns { get; set; }
    }
}
