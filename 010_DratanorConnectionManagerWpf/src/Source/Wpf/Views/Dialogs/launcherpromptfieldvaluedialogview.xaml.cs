/*
 * Shows a modal window that only loads its markup, registered under the literal view-model name as
 * its presentation identifier.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;


namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = "LauncherPromptFieldValueDialogViewModel", Modal = true)]
    public partial class LauncherPromptFieldValueDialogView : DialogViewBase
    {
        public LauncherPromptFieldValueDialogView()
        {
            InitializeComponent();
        }
    }
}
