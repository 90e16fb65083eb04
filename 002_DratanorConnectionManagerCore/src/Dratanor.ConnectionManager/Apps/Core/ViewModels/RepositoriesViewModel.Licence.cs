using Dratanor.Licensing;

namespace Dratanor.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel
    {
        // the licence service the tree's clipboard commands check (the maker's licensing library)
        private ILicenseService licenseService => MvvmCross.Mvx.IoCProvider.Resolve<ILicenseService>();
    }

    internal static class CMResources
    {
        public const string KeyStorePasteNotSupported = "Paste in the local storage is not supported in the free version.";
        public const string KeyStoreCutNotSupported = "Cut in the local storage is not supported in the free version.";
        public const string KeyStoreCopyNotSupported = "Copy in the local storage is not supported in the free version.";
    }
}
