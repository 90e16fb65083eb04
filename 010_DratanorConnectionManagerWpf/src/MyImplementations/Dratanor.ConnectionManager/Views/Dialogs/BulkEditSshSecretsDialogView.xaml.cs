/*
 * Code-behind for a modal bulk SSH secrets dialog that passes what the user types in its password
 * and passphrase boxes to the view model. The view model's two commands are bound one way into
 * this view's command properties. Each box's change handler runs the matching command with that
 * box's SecurePassword, so the secret reaches the view model as a SecureString rather than through
 * a text binding.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(BulkEditSshSecretsDialogView), Modal = true)]
    public partial class BulkEditSshSecretsDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }
        public IMvxCommand SetPassphraseCommand { get; set; }

        public BulkEditSshSecretsDialogView()
        {
            InitializeComponent();

            // The change handlers below rely on this binding having copied the view model's
            // commands into the two properties.
            var bindingSet = this.CreateBindingSet<BulkEditSshSecretsDialogView, BulkEditSshSecretsDialogViewModel>();
            bindingSet.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            bindingSet.Bind(this).For(view => view.SetPassphraseCommand).To(model => model.SetPassphraseCommand).OneWay();
            bindingSet.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void PassphraseBox_PassphraseChanged(object sender, RoutedEventArgs e)
        {
            SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
        }

        // CanEditPrivateKey raises no change of its own: announce it, so the key file, the passphrase and Save follow the box.
        private void EditPrivateKey_Click(object sender, RoutedEventArgs e)
        {
            ((BulkEditSshSecretsDialogViewModel)DataContext).RaisePropertyChanged(nameof(BulkEditSshSecretsDialogViewModel.CanEditPrivateKey));
        }
    }
}
