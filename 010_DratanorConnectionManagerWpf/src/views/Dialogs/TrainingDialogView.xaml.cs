using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Diagnostics;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(TrainingDialogView), Modal = true)]
    public partial class TrainingDialogView : DialogViewBase
    {
        public TrainingDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(((TrainingDialogViewModel)DataContext).Link) { UseShellExecute = true });
            }
            catch { }
        }
    }
}
