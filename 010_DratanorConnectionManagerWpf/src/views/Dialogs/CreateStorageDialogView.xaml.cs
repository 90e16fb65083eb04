/*
 * Code-behind for a modal dialog that sets up a password-protected storage location. The password
 * and confirmation boxes pass their SecurePassword through two commands, which the binding set
 * takes one-way from CreateStorageDialogViewModel. A folder browser fills tb_DataFolder.
 */
using System.Security;
using System.Windows.Controls;
using System.Windows.Forms;

using MvvmCross.Commands;
using MvvmCross.Binding.BindingContext;

using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Dialogs.Utilities;
using Dratanor.ConnectionManager.Core.Resources;
using Application = System.Windows.Application;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentationAttribute(
        Identifier = nameof(CreateStorageDialogView),
        Modal = true
    )]

    public partial class CreateStorageDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }
        public IMvxCommand SetConfirmPasswordCommand { get; set; }

        public CreateStorageDialogView()
        {
            InitializeComponent();
            // Assigned before Apply, so the one-way bindings replace these values once they supply
            // the view model's commands.
            SetPasswordCommand = new MvxCommand<SecureString>(ValidatePasswordAction);
            SetConfirmPasswordCommand = new MvxCommand<SecureString>(ValidateConfirmPasswordAction);

            var set = this.CreateBindingSet<CreateStorageDialogView, CreateStorageDialogViewModel>();

            set.Bind(this).
                For(view => view.SetPasswordCommand).
                To(model => model.SetPasswordCommand).
                OneWay();

            set.Bind(this).
                For(view => view.SetConfirmPasswordCommand).
                To(model => model.SetConfirmPasswordCommand).
                OneWay();

            set.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void ValidatePasswordAction(SecureString securePassword)
        {

        }
        
        private void ValidateConfirmPasswordAction(SecureString secureConfirmPassword)
        {

        }
        private void ConfirmPasswordBox_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends the confirmation through its own command, so the view model gets the two
            // values separately on each change.
            SetConfirmPasswordCommand.Execute(ConfirmPasswordBox.SecurePassword);
        }

        private void Btn_Browse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                // The dialog result is not checked; the text box changes only when SelectedPath is
                // non-blank, so a cancel with no preselected path leaves the current folder in
                // place.
                fbd.ShowDialog();
                string selectedFolder = fbd.SelectedPath;

                if (!string.IsNullOrWhiteSpace(selectedFolder))
                {
                    tb_DataFolder.Text = selectedFolder;
                }
            }
        }
    }
}
