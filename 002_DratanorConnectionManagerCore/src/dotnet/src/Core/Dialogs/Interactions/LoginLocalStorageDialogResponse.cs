/*
 * Adds the NeedCreateLocalStorage flag, false by default, to the inherited Result.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class LoginLocalStorageDialogResponse : DialogResultResponse
    {
        public bool NeedCreateLocalStorage { get; set; }
    }
}
