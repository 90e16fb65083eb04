/*
 * Modal window the presenter finds under the "DisableEncryptedModeDialogView" identifier rather
 * than its class name; the code-behind only loads its XAML layout.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;


namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = "DisableEncryptedModeDialogView", Modal = true)]
    public partial class SelectApplicationModeDialogView : DialogViewBase
    {  

        public SelectApplicationModeDialogView()
        {
            InitializeComponent();
        }

       
    }
}
