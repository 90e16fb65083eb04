using System.Windows;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>Asks whether to install the update AppUpdate found (tbMessage shows its change log link).</summary>
    public partial class UpdateAvailableDialogView : Window
    {
        public UpdateAvailableDialogView()
        {
            InitializeComponent();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
