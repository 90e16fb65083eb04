/*
 * Wraps one nullable UserSettings value, which stays unset until assigned.
 */
#nullable enable

using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class GlobalUserSettingsDialogRequest
    {
        public UserSettings? UserSettings { get; set; }
    }
}
