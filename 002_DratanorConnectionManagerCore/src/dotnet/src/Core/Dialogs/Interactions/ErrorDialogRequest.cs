/*
 * Holds a tag, a message and the IsUnhandledException flag, which defaults to false.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ErrorDialogRequest
    {
        public string? Tag { get; set; }

        public string? Message { get; set; }

        public bool IsUnhandledException { get; set; }
    }
}
