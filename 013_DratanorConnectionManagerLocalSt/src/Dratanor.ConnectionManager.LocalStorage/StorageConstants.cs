namespace LocalStorageServices
{
    /// <summary>
    /// Names and versions of the local storage and of its backups.
    /// </summary>
    internal static class AppConstants
    {
        /// <summary>Version of the content written by this build (3.0 to 3.6 are migrated on load).</summary>
        public const string CmStorageVersion = Storages.ContentVersion;

        /// <summary>Assumed CM version of a storage written before the CM version was recorded.</summary>
        public const string FirstCmVersion = "2.0.0.0";

        public const string IsolatedFolderName = "Backup";

        public const string IsolatedFolderTimestampFormat = "yyyyMMdd-HHmmss";

        public const string IsolatedFolderRevisionSeparator = "_";
    }

    /// <summary>
    /// Versions of the settings content.
    /// </summary>
    internal static class Storages
    {
        public const string ContentVersion = "3.7";

        /// <summary>Settings written before SSH key handling; their macOS terminal font is replaced.</summary>
        public const string NoSshKeyHandlingContentVersion = "3.6";
    }

    internal partial class LocalStorageExporter
    {
        /// <summary>
        /// Schema versions of the export file.
        /// </summary>
        private static class Version
        {
            public const string V2_0_0 = "2.0.0";
            public const string V2_1_0 = "2.1.0";
            public const string V2_2_0 = "2.2.0";
            public const string V2_3_0 = "2.3.0";
        }
    }

    internal static class Consts
    {
        /// <summary>Folder tag of the secrets of a 3.0 storage, which had no folders.</summary>
        public const string RootDefaultTag = "Root";
    }

    internal static class ExportImportContants
    {
        public const string RDPSecret = "RDP";
        public const string SSHSecret = "SSH";
        public const string SecretType = "SecretType";
        public const string SecretTypeIsInvalid = "Secret type is invalid";
        public const string InvalidSecretName = "Secret {Name} is not valid and is not imported";
        public const string InvalidFolderName = "Folder {Name} is not valid and is not imported";
    }

    internal partial class LocalStorageService
    {
        private const string Version30 = "3.0";
        private const string Version31 = "3.1";
        private const string Version32 = "3.2";
        private const string Version33 = "3.3";
        private const string Version34 = "3.4";
        private const string Version35 = "3.5";
        private const string Version36 = "3.6";
    }
}
