/*
 * Code-behind for a modal create-folder dialog whose password box sends each change to the view
 * model as a SecureString.
 */
using System.Security;
using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(CreateFolderDialogView), Modal = true)]
    public partial class CreateFolderDialogView : DialogViewBase
    {
        public CreateFolderDialogView()
        {
            InitializeComponent();

            var bindingSet = this.CreateBindingSet<CreateFolderDialogView, CreateFolderDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Apply();
        }

        /// <summary>
        /// Filled by the one-way binding in the constructor; PasswordChanged executes it with the
        /// box's SecurePassword on every change.
        /// </summary>
        public IMvxCommand SetPasswordCommand { get; set; }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
