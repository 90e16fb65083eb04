using System.Windows.Forms;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SelectUserDataLocationDialogView), Modal = true)]
    public partial class SelectUserDataLocationDialogView : DialogViewBase
    {
        public SelectUserDataLocationDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                fbd.ShowDialog();
                string selectedFolder = fbd.SelectedPath;

                if (!string.IsNullOrWhiteSpace(selectedFolder))
                {
                    tb_DataFolder.Text = selectedFolder;
                }
            }
        }
    }
}
