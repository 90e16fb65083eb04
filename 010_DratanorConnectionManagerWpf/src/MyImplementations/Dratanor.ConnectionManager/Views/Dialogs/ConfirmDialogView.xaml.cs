/*
 * Code-behind for a modal confirmation dialog window opened by MvvmCross; its content and
 * behaviour come from the XAML and the bound view model, and the constructor only loads that XAML.
 */
using System.Windows;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Wpf.Controls;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ConfirmDialogView), Modal = true)]
    public partial class ConfirmDialogView : DialogViewBase
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
