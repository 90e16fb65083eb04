using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(BackupLocalConnectionsDialogView), Modal = true)]
    public partial class BackupLocalConnectionsDialogView : DialogViewBase
    {
        public BackupLocalConnectionsDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "JSON Files (*.json)|*.json|All files (*.*)|*.*",
                FileName = tb_BackupFile.Text
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                tb_BackupFile.Text = saveFileDialog.FileName;
            }
        }
    }
}
