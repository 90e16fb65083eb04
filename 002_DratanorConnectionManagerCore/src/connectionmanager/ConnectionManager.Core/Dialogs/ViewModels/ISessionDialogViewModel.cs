/*
 * Gives a session dialog view model a read-only string Tag.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface ISessionDialogViewModel
    {
        string Tag { get; }
    }
}
