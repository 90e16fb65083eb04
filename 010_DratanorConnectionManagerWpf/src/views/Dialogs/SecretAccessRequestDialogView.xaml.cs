/*
 * Modal window registered with the MvvmCross presenter under its own type name; the code-behind
 * only loads its XAML layout.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(SecretAccessRequestDialogView), Modal = true)]
    public partial class SecretAccessRequestDialogView : DialogViewBase
    {
        public SecretAccessRequestDialogView()
        {
            InitializeComponent();            
        }
    }
}
