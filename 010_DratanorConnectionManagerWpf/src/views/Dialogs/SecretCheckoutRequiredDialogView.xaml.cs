/*
 * Modal window registered with the presenter under the identifier named in its attribute; the
 * constructor only loads the XAML layout.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretDoubleLockAccessDialogView), Modal = true)]
    public partial class SecretCheckoutRequiredDialogView : DialogViewBase
    {
        public SecretCheckoutRequiredDialogView()
        {
            InitializeComponent();
        }

    }
}
