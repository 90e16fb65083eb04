/*
 * Modal dialog whose link button opens the view model's Link through the operating system shell.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Diagnostics;
using System.Windows;


namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(NotifyDialogView), Modal = true)]
    public partial class NotifyDialogView : DialogViewBase
    {
        public NotifyDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the OS open the target with its default handler, and any
                // exception is swallowed so a failed launch leaves the dialog open.
                Process.Start(new ProcessStartInfo(((NotifyDialogViewModel)DataContext).Link) { UseShellExecute = true });
            }
            catch { }
        }
    }
}
