/*
 * Code-behind for a modal dialog that asks for a user name and password, sending each password
 * change to the view model as a SecureString through a command bound one way from it.
 */
using System.Security;
using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ConfirmUsernamePasswordDialogView), Modal = true)]
    public partial class ConfirmUsernamePasswordDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }

        public ConfirmUsernamePasswordDialogView()
        {
            InitializeComponent();
            
            var bindingSet = this.CreateBindingSet<ConfirmUsernamePasswordDialogView, ConfirmUsernamePasswordDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        /// <summary>
        /// After the first render, a user name that is already filled in moves focus to the
        /// password box so the password can be typed at once; a blank name leaves focus where the
        /// XAML puts it.
        /// </summary>
        private void DialogViewBase_ContentRendered(object sender, System.EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(tbUserName.Text) == false)
            {
                PasswordBox.Focus();
            }
        }
    }
}
