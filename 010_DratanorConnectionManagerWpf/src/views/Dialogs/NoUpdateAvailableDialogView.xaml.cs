/*
 * Plain window whose button closes it with a true DialogResult, which is what ShowDialog returns
 * to the caller.
 */
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    public partial class NoUpdateAvailableDialogView : Window
    {
               
        public NoUpdateAvailableDialogView()
        {
            InitializeComponent();
        }
       
        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
