/*
 * Passes the typed password to its view model as a SecureString. The constructor binds the view
 * model's SetPasswordCommand one-way onto this view's property, and each password change runs that
 * command with the box's current SecurePassword.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretDoubleLockAccessDialogView), Modal = true)]
    public partial class SecretDoubleLockAccessDialogView : DialogViewBase
    {

        public IMvxCommand SetPasswordCommand
        {
            get;
            set;
        }

        public SecretDoubleLockAccessDialogView()
        {
            InitializeComponent();


            this.CreateBindingSet<SecretDoubleLockAccessDialogView, SecretDoubleLockAccessDialogViewModel>().
                                Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).
                                OneWay().Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The property has no value of its own, so this call relies on the binding applied in
            // the constructor.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
