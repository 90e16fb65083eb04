/*
 * Inactivity prompt settings: a tag and two durations, both given in whole minutes.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SessionInactivityDialogRequest
{
    public string Tag { get; set; }
    public int InactivityMinutes { get; set; }
    public int UserActionTimeoutMinutes { get; set; }
}
