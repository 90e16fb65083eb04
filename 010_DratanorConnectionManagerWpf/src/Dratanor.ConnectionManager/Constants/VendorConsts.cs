/*
 * Names shared across the program: the executable name, the shared app-data subfolder, and the
 * vendor and application names used to build registry key paths.
 */
namespace Dratanor.ConnectionManager.Common.Constants
{
    public class VendorConsts
    {
        public const string ProcessName = "Dratanor.ConnectionManager";
        public const string SharedAppDataFolderPath = "Dratanor\\Connection Manager";
        public const string VendorName = "Dratanor Inc.";
        public const string ApplicationName = "Dratanor Connection Manager";
    }
}
