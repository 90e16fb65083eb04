/*
 * Holds one selectable secret template as a checked flag, a name and an id. Each setter raises
 * PropertyChanged on every assignment, even when the value is unchanged, so bindings such as a
 * check box list stay current.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Navigation
{
    using MvvmCross.ViewModels;

    public class SecretTemplateViewModel : MvxViewModel
    {
        private bool isChecked;

        private string name;

        private string id;

        public SecretTemplateViewModel()
        {
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public string Id
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }
    }
}
