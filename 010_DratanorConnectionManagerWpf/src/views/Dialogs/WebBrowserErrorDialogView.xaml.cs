using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Diagnostics;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(WebBrowserErrorDialogView), Modal = true)]
    public partial class WebBrowserErrorDialogView : DialogViewBase
    {
        public WebBrowserErrorDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Link_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(((WebBrowserErrorDialogViewModel)DataContext).Link) { UseShellExecute = true });
            }
            catch { }
        }
    }
}
