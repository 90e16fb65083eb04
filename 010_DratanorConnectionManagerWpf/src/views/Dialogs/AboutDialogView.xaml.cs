using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(AboutDialogView), Modal = true)]
    public partial class AboutDialogView : DialogViewBase
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
