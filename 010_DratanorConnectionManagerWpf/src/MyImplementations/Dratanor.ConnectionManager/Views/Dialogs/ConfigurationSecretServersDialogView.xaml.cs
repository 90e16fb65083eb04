/*
 * Code-behind for a modal dialog window that MvvmCross presents under its attribute's identifier;
 * the constructor only loads the XAML layout.
 */
using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ConfirmDialogView), Modal = true)]
    public partial class ConfigurationSecretServersDialogView : DialogViewBase
    {
        public ConfigurationSecretServersDialogView()
        {
            InitializeComponent();
        }
    }
}
