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

// Core namespaces that files of the program name in using lines; Core declares nothing in them.
namespace Dratanor.ConnectionManager.Core.Dialogs.Utilities
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Maps
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.ViewModels.SecretServer
{
    internal static class NamespaceMarker { }
}

namespace Dratanor.ConnectionManager.Core.Resources
{
    internal static class NamespaceMarker { }
}
