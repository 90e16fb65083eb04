// Stand-in for PrimoSoftware.AVBlocks.Library (commercial codec library): start, stop and licence state.
// The stand-in knows no vendor key: it takes the licence text and still reports no licence.
namespace PrimoSoftware.AVBlocks
{
    public static class Library
    {
        public static bool Initialize()
        {
            return true;
        }

        public static void Shutdown()
        {
        }

        public static void SetLicense(string license)
        {
        }

        public static bool IsLicensed(string product, string feature)
        {
            return false;
        }
    }
}
