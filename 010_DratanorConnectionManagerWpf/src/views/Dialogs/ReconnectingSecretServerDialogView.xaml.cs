/*
 * Modal window registered with the MvvmCross presenter under its own type name; the code-behind
 * only loads the XAML layout.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;
using System.Windows.Media.Animation;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ReconnectingSecretServerDialogView), Modal = true)]
    public partial class ReconnectingSecretServerDialogView : DialogViewBase
    {
        public ReconnectingSecretServerDialogView()
        {
            InitializeComponent();
        }
    }
}
