// Stand-in for MvvmCross: namespaces that the project's files name in using lines without calling anything in them.
// Each holds one internal marker so that the using line binds.
namespace MvvmCross.Views
{
    internal static class NamespaceMarker { }
}

namespace MvvmCross.ViewModels.Result
{
    internal static class NamespaceMarker { }
}

namespace MvvmCross.ViewModels.EventArguments
{
    internal static class NamespaceMarker { }
}

namespace MvvmCross.Plugin.Json.Localization
{
    internal static class NamespaceMarker { }
}
