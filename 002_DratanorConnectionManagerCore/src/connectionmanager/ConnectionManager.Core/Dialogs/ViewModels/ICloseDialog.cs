/*
 * Exposes one MvvmCross command that a dialog view model offers for closing itself.
 */
using MvvmCross.Commands;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface ICloseDialog
    {
        IMvxCommand CloseDialogCommand { get; }
    }
}
