/*
 * Code-behind for a modal RDP import window that lets the user pick several files and hands their
 * paths to the view model's AddFilesCommand, which reaches setFilePathCommand through a one-way
 * binding.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Microsoft.Win32;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Converters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ImportRdpDialogView), Modal = true)]
    public partial class ImportRdpDialogView : DialogViewBase
    {
        public ImportRdpDialogView()
        {
            InitializeComponent();
            var set = this.CreateBindingSet<ImportRdpDialogView, ImportRdpDialogViewModel>();
            set.Bind(this).For(view => view.setFilePathCommand).To(model => model.AddFilesCommand).OneWay();
            set.Apply();
        }

        /// <summary>
        /// Filled only by the binding set up in the constructor.
        /// </summary>
        public IMvxCommand<List<string>> setFilePathCommand { get; set; }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = "RDP Files (*.rdp)|*.rdp|All files (*.*)|*.*";
            // All chosen paths go to the command as one list, and cancelling sends nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                var filePath = openFileDialog.FileNames;
                setFilePathCommand.Execute(filePath.ToList());
            }
        }
    }
}
