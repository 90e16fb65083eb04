using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Wpf.Extensions;
using Microsoft.Win32;
using MvvmCross.Converters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;


namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ImportCsvDialogView), Modal = true)]
    public partial class ImportCsvDialogView : DialogViewBase
    {
        public ImportCsvDialogView()
        {
            InitializeComponent();
        }

        private void Step1Panel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv|All files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                var filePath = openFileDialog.FileName;
                tb_csvFile.Text = filePath;
            }
        }
    }
}
