/*
 * Sealed class with no members; an instance carries no data, only its type.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public sealed class DummyResponse
    {
    }
}
