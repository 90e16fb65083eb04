// Stand-in for PrimoSoftware.AVBlocks.Library (commercial codec library): start, stop and licence state.
// The stand-in knows no vendor key, so it reports no licence whatever text it is given.
namespace PrimoSoftware.AVBlocks
{
    public static class Library
    {
        private static bool initialized;
        private static string licenseText;

        public static bool Initialize()
        {
            initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            initialized = false;
            licenseText = null;
        }

        public static void SetLicense(string license)
        {
            licenseText = license;
        }

        public static bool IsLicensed(string product, string feature)
        {
            return false;
        }
    }
}
