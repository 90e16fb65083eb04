using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EnableEncryptedModeDialogView), Modal = true)]
    public partial class EnableEncryptedModeDialogView : DialogViewBase
    {
        public EnableEncryptedModeDialogView()
        {
            InitializeComponent();
        }
    }
}
