/*
 * Holds five nullable strings: title, message, details, a link and its display text; none of them
 * is checked or required.
 */
#nullable enable

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ErrorSmartDialogRequest
    {
        public string? Title { get; set; }

        public string? Message { get; set; }

        public string? Details { get; set; }

        public string? Link { get; set; }

        public string? LinkText { get; set; }
    }
}
