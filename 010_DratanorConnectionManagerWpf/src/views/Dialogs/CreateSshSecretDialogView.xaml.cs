/*
 * Code-behind for a modal dialog that creates an SSH secret. The constructor binds
 * SetPasswordCommand and SetPassphraseCommand one-way from CreateSshSecretDialogViewModel. The two
 * change handlers push each box's SecurePassword into those commands, and the browse handler
 * writes a chosen key file path into tb_PrivateKeyFile.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Core;
using Rebex.Networking.Ssh;
using Rebex.Security.Cryptography;
using MvvmCross.Commands;
using MvvmCross.Binding.BindingContext;
using Dratanor.ConnectionManager.Core.Maps;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(CreateRdpSecretDialogView), Modal = true)]
    public partial class CreateSshSecretDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }
        public IMvxCommand SetPassphraseCommand { get; set; }



        public CreateSshSecretDialogView()
        {
            InitializeComponent();

            var set = this.CreateBindingSet<CreateSshSecretDialogView, CreateSshSecretDialogViewModel>();

            set.Bind(this).
                For(view => view.SetPasswordCommand).
                To(model => model.SetPasswordCommand).
                OneWay();

            set.Bind(this).
                For(view => view.SetPassphraseCommand).
                To(model => model.SetPassphraseCommand).
                OneWay();

            set.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Sends the SecurePassword on every change, so the view model receives the box's
            // current content after each edit.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }


        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "APK Files (*.ppk)|*.ppk|All files (*.*)|*.*";
            bool? result = openFileDialog.ShowDialog();
            // ShowDialog returns true only when the user confirms a file; on cancel or close the
            // text box keeps its previous path.
            if (result.HasValue && result.Value)
            {
                var selectedItem = openFileDialog.FileName;
                this.tb_PrivateKeyFile.Text = selectedItem;

            }
        }

        private void PassphraseBox_PaassphraseChanged(object sender, RoutedEventArgs e)
        {
            // Does for the key passphrase what PasswordBox_PasswordChanged does for the password.
            SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
        }
    }
}
