/*
 * Sealed holder for one flag, IsRequestedByUser, which stays false unless a caller sets it.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public sealed class DisableEncryptedModeRequest
    {
        public bool IsRequestedByUser { get; set; }
    }
}
