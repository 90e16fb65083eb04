// Namespaces that the program's files name in using lines without using anything in them.
// Each holds one internal marker so that the using line binds.
namespace Dratanor.ConnectionManager.Wpf.Behaviors.Interfaces
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.Wpf.Behaviors
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Wpf.Controls
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Wpf.CoreGui.Bases
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Wpf.Extensions
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Wpf.Helpers
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Wpf.Messages
{
    internal static class NamespaceMarker { }
}

namespace Rebex.Networking.Ssh
{
    internal static class NamespaceMarker { }
}

namespace Rebex.Security.Cryptography
{
    internal static class NamespaceMarker { }
}
