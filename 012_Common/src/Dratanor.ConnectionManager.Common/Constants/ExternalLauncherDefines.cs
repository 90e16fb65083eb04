namespace Dratanor.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Names of the external (protocol handler) launcher: the temp folder its parameter files are dropped in, their
    /// extension, and the parameter names a launch request carries (Core's ExternalLauncherManager, WPF's App and AppSettings).
    /// </summary>
    public static class ExternalLauncherDefines
    {
        public const string ExternalLauncherFolderName = "DratanorConnectionManagerLauncher";
        public const string ExternalLauncherFileExtension = ".json";
        public const string ExternalLauncherWebLoginType = "weblogin";
        public const string LauncherObjectName = "ProtocolHandlerLauncher";
        public const string PhArgUrl = "url";
        public const string PhArgSecretGuid = "guid";
        public const string PhArgLauncherSessionToken = "sessionguid";
        public const string PhArgLauncherType = "launchertype";
        public const string PhArgLauncherApi = "api";
        public const string PhArgTimestamp = "timestamp";
    }
}
