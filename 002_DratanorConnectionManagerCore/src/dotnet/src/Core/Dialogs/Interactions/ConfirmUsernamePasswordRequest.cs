/*
 * Holds a tag, a user name and the NeedPasswordForLogin flag; the strings stay null and the flag
 * false until assigned.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ConfirmUsernamePasswordRequest
    {
        public string? Tag { get; set; }

        public string? UserName { get; set; }

        public bool NeedPasswordForLogin { get; set; }
    }
}
