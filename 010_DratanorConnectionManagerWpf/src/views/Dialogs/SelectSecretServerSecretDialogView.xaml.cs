using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SelectSecretServerSecretDialogView), Modal = true)]
    public partial class SelectSecretServerSecretDialogView : DialogViewBase
    {
        public SelectSecretServerSecretDialogView()
        {
            InitializeComponent();
        }

        private void RepositoriesTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((SelectSecretServerSecretDialogViewModel)DataContext).SelectNodeCommand.Execute(e.NewValue);
        }

        // The unlock command reads the selected repository, so it runs once a repository is selected.
        private void Btn_Unlock_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (SelectSecretServerSecretDialogViewModel)DataContext;
            if (viewModel.SelectedRepository != null)
            {
                viewModel.UnlockRepositoryCommand.Execute();
            }
        }
    }
}
