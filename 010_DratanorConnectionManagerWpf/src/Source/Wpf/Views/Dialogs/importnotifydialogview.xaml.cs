/*
 * Code-behind for a modal import result window whose two buttons open the files at PathToDefaults
 * and PathToFailed, kept in sync with the view model through two-way bindings.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Converters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Button = System.Windows.Controls.Button;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ImportNotifyDialogView), Modal = true)]
    public partial class ImportNotifyDialogView : DialogViewBase
    {
        public string PathToDefaults { get; set; }
        public string PathToFailed { get; set; }

        public ImportNotifyDialogView()
        {
            InitializeComponent();

            var set = this.CreateBindingSet<ImportNotifyDialogView, ImportNotifyDialogViewModel>();
            set.Bind(this).For(view => view.PathToDefaults).To(model => model.PathToDefaults).TwoWay();
            set.Bind(this).For(view => view.PathToFailed).To(model => model.PathToFailed).TwoWay();
            set.Apply();
        }

        private void SuccessButton_Click(object sender, RoutedEventArgs e)
        {
            // A null, empty or missing path makes File.Exists false, so the button does nothing
            // instead of throwing.
            if (File.Exists(PathToDefaults))
            {
                Process.Start(PathToDefaults);
            }
        }

        private void FailedButton_Click(object sender, RoutedEventArgs e)
        {
            // Guarded the same way as the success button.
            if (File.Exists(PathToFailed))
            {
                Process.Start(PathToFailed);
            }
        }
    }
}
