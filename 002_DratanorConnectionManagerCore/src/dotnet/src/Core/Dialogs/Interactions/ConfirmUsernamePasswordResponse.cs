/*
 * Adds a user name and a password to the inherited Result flag; either string may stay null.
 */
#nullable enable

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ConfirmUsernamePasswordResponse : DialogResultResponse
    {
        public string? UserName { get; set; }
        public string? Password { get; set; }
    }
}
