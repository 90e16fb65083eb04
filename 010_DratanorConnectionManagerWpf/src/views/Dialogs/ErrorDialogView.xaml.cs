using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ErrorDialogView), Modal = true)]
    public partial class ErrorDialogView : DialogViewBase
    {
        public ErrorDialogView()
        {
            InitializeComponent();
        }
    }
}
