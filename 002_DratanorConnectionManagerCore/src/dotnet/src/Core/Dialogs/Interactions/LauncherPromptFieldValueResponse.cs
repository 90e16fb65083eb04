/*
 * Adds a nullable Value string, a nullable SiteId and a RememberSite flag to the inherited Result.
 */
#nullable enable

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class LauncherPromptFieldValueResponse : DialogResultResponse
    {
        public string? Value { get; set; }
        public int? SiteId { get; set; }
        public bool RememberSite { get; set; }
    }
}
