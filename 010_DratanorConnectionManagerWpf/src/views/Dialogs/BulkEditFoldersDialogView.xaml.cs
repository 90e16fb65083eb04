using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(BulkEditFoldersDialogView), Modal = true)]
    public partial class BulkEditFoldersDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }

        public BulkEditFoldersDialogView()
        {
            InitializeComponent();

            var bindingSet = this.CreateBindingSet<BulkEditFoldersDialogView, BulkEditFoldersDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
