/*
 * Holds one nullable FileName string, unset by default.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class LoginLocalStorageDialogRequest
    {
        public string? FileName { get; set; }
    }
}
