/*
 * Adds the entered Text to the inherited Result; Text may be null even when Result is true.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class EnterTextResponse : DialogResultResponse
    {
        public string? Text { get; set; }
    }
}
