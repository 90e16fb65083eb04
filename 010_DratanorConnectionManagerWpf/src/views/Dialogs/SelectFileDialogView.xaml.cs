using System;
using System.Linq;
using System.Windows;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Picks files (or a folder) with the Windows file dialogs; the paths, separated by ';', go to SelectFilesCommand.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(SelectFileDialogView), Modal = true)]
    public partial class SelectFileDialogView : DialogViewBase
    {
        public SelectFileDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (SelectFileDialogViewModel)DataContext;
            if (viewModel.IsSelectDirectories)
            {
                using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
                {
                    fbd.ShowDialog();
                    if (!string.IsNullOrWhiteSpace(fbd.SelectedPath))
                    {
                        tb_Files.Text = fbd.SelectedPath;
                    }
                }
                return;
            }

            FileDialog fileDialog = viewModel.IsFileSaveDialog
                ? new SaveFileDialog()
                : new OpenFileDialog { Multiselect = viewModel.IsMultipleSelectAllowed };
            fileDialog.Filter = string.Join("|", (viewModel.FileExtensions ?? new()).Select((extension, i) => $"{viewModel.ExtensionLabels[i]}|*.{extension}"));
            fileDialog.DefaultExt = viewModel.DefaultFileExtenison;

            if (fileDialog.ShowDialog() == true)
            {
                tb_Files.Text = string.Join(";", fileDialog.FileNames);
            }
        }

        private void Btn_Select_Click(object sender, RoutedEventArgs e)
        {
            ((SelectFileDialogViewModel)DataContext).SelectFilesCommand.Execute(tb_Files.Text
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToList());
        }
    }
}
