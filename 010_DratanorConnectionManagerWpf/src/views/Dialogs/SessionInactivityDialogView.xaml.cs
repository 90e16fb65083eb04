using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SessionInactivityDialogView), Modal = true)]
    public partial class SessionInactivityDialogView : DialogViewBase
    {
        public SessionInactivityDialogView()
        {
            InitializeComponent();
        }
    }
}
