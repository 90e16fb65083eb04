/*
 * Code-behind for a two-step modal CSV import window. The view model's CurrentStep drives the
 * view's CurrentStep one way, which shows one step panel at a time. The delimiter radio buttons
 * write to the view model, and browsing fills the file text box.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Wpf.Extensions;
using Microsoft.Win32;
using MvvmCross.Binding.BindingContext;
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
            var set = this.CreateBindingSet<ImportCsvDialogView, ImportCsvDialogViewModel>();
            set.Bind(this).For(view => view.CurrentStep).To(model => model.CurrentStep).OneWay();
            set.Apply();
        }

        /// <summary>
        /// The getter reports 2 while step2Panel is visible and 1 otherwise. The setter collapses
        /// both panels for any value other than 1 or 2.
        /// </summary>
        public int CurrentStep
        {
            get => step2Panel.IsVisible ? 2 : 1;
            set
            {
                step1Panel.Visibility = value == 1 ? Visibility.Visible : Visibility.Collapsed;
                step2Panel.Visibility = value == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each radio button carries its delimiter text in Tag, and the cast requires a string
        /// there.
        /// </summary>
        private void Delimiter_Checked(object sender, RoutedEventArgs e)
        {
            if (DataContext is ImportCsvDialogViewModel viewModel)
                viewModel.Delimeter = (string)((RadioButton)sender).Tag;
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

            // Cancelling leaves tb_csvFile unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                var filePath = openFileDialog.FileName;
                tb_csvFile.Text = filePath;
            }
        }
    }
}
