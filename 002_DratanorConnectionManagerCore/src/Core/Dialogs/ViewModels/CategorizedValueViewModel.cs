/*
 * Holds one node of a tree of named values, where a node flagged as a category groups child nodes.
 * Each setter raises a change notification so bound views refresh. Replacing ChildValues notifies
 * through the setter, while adding to the collection relies on the observable collection's own
 * events.
 */
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CategorizedValueViewModel : MvxViewModel
    {
        private string name;
        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private bool isCategory;
        public bool IsCategory
        {
            get => isCategory;
            set
            {
                isCategory = value;
                RaisePropertyChanged(nameof(IsCategory));
            }
        }

        private MvxObservableCollection<CategorizedValueViewModel> childValues;
        public MvxObservableCollection<CategorizedValueViewModel> ChildValues
        {
            get => childValues;
            set
            {
                childValues = value;
                RaisePropertyChanged(nameof(ChildValues));
            }
        }
    }
}
