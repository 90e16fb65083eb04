using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Microsoft.Win32;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EditSshSecretDialogView), Modal = true)]
    public partial class EditSshSecretDialogView : DialogViewBase
    {
        public IMvxCommand SetPasswordCommand { get; set; }
        public IMvxCommand SetPassphraseCommand { get; set; }

        public EditSshSecretDialogView()
        {
            InitializeComponent();

            var set = this.CreateBindingSet<EditSshSecretDialogView, EditSshSecretDialogViewModel>();
            set.Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay();
            set.Bind(this).For(view => view.SetPassphraseCommand).To(model => model.SetPassphraseCommand).OneWay();
            set.Apply();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void PassphraseBox_PaassphraseChanged(object sender, RoutedEventArgs e)
        {
            SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "APK Files (*.ppk)|*.ppk|All files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true)
            {
                tb_PrivateKeyFile.Text = openFileDialog.FileName;
            }
        }
    }
}
