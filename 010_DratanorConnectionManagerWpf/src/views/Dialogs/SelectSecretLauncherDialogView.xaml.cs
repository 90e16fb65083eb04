using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SelectSecretLauncherDialogView), Modal = true)]
    public partial class SelectSecretLauncherDialogView : DialogViewBase
    {
        public SelectSecretLauncherDialogView()
        {
            InitializeComponent();
        }
    }
}
