/*
 * Code-behind for a modal dialog window that only loads its XAML layout and inherits Alt+F4
 * closing and the close-command binding from DialogViewBase.
 */
using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(DisableEncryptedModeDialogView), Modal = true)]

    public partial class DisableEncryptedModeDialogView : DialogViewBase
    {
        public DisableEncryptedModeDialogView()
        {
            InitializeComponent();
        }
    }
}
