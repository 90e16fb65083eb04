/*
 * Base response whose Result flag is false by default; every response type here except
 * DummyResponse inherits it.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class DialogResultResponse
    {
        public bool Result { get; set; }
    }
}
