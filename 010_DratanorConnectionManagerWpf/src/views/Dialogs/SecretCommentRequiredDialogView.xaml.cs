/*
 * Modal window registered with the MvvmCross presenter under its own type name; the code-behind
 * only loads its XAML layout.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretCommentRequiredDialogView), Modal = true)]
    public partial class SecretCommentRequiredDialogView : DialogViewBase
    {
        public SecretCommentRequiredDialogView()
        {
            InitializeComponent();
             
        }
    }
}
