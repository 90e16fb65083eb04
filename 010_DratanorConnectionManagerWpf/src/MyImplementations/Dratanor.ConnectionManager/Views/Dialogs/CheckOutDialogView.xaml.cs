/*
 * Code-behind for a modal check-out dialog that MvvmCross opens as a window; the constructor only
 * loads the XAML.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(CheckOutDialogView), Modal = true)]
    public partial class CheckOutDialogView : DialogViewBase
    {
        public CheckOutDialogView()
        {
            InitializeComponent();
        }
    }
}
