// Namespaces that this part's files name in using lines without calling anything in them and that no part
// holds. Each gets one internal marker so that the using line binds.
namespace Dratanor.ConnectionManager.Common.Enums
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Extentions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Configurations
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Resources
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.Interfaces.Secrets
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Common.ExtensionsTools
{
    internal static class NamespaceMarker { }
}
