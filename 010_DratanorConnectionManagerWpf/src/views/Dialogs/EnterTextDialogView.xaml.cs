using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EnterTextDialogView), Modal = true)]
    public partial class EnterTextDialogView : DialogViewBase
    {
        public EnterTextDialogView()
        {
            InitializeComponent();
        }
    }
}
