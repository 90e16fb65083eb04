using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ErrorSmartDialogView), Modal = true)]
    public partial class ErrorSmartDialogView : DialogViewBase
    {
        public ErrorSmartDialogView()
        {
            InitializeComponent();
        }
    }
}
