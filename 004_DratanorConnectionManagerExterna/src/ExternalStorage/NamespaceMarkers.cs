// A namespace that this part's files name in a using line without calling anything in it and that no part
// holds. It gets one internal marker so that the using line binds.
namespace Dratanor.ConnectionManager.Common.Exceptions.Abstract
{
    internal static class NamespaceMarker { }
}
