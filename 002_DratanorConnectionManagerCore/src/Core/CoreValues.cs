namespace Dratanor.ConnectionManager.Core
{
    /// <summary>Names RegisterCoreServices matches types by (validators are the public types whose name ends so).</summary>
    internal static class Values
    {
        public const string ValidatorName = "Validator";
    }
}

namespace Dratanor.ConnectionManager.Core.Utils
{
    /// <summary>Values of the launcher options that AppStart fills in when the settings have none.</summary>
    public static class LauncherUtilities
    {
        /// <summary>The auto re-authenticate (auto lock) setting for a numeric option: 0 off, otherwise on, written as the setting is read ("true"/"false").</summary>
        public static string GetAutoLockEnumBasedOnValue(int value) => value != 0 ? "true" : "false";
    }
}
