/*
 * Holds caption, label and OK button text, all nullable strings that stay null unless assigned.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class EnterTextRequest
    {
        public string? CaptionText { get; set; }

        public string? LabelText { get; set; }

        public string? OkButtonText { get; set; }
    }
}
