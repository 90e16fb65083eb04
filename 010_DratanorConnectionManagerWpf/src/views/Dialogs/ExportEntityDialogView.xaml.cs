using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ExportEntityDialogView), Modal = true)]
    public partial class ExportEntityDialogView : DialogViewBase
    {
        public ExportEntityDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "JSON Files (*.json)|*.json|All files (*.*)|*.*",
                FileName = tb_ExportPath.Text
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                tb_ExportPath.Text = saveFileDialog.FileName;
            }
        }
    }
}
