namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// Property names used for import mapping properties
    /// </summary>
    public static class RdpProperties
    {
        /// <summary>
        /// Name
        /// </summary>
        public const string Name = nameof(Name);

        /// <summary>
        /// Computer Name
        /// </summary>
        public const string ComputerName = nameof(ComputerName);

        /// <summary>
        /// Port
        /// </summary>
        public const string Port = nameof(Port);

        /// <summary>
        /// Credentials
        /// </summary>         
        public const string Credentials = nameof(Credentials);               

        /// <summary>
        /// UserName
        /// </summary>         
        public const string UserName = nameof(UserName);

        /// <summary>
        /// Password
        /// </summary>
        public const string Password = nameof(Password);


        /// <summary>
        /// Custom Width
        /// </summary>
        public const string CustomWidth = nameof(CustomWidth);

        /// <summary>
        /// Custom Height
        /// </summary>
        public const string CustomHeight = nameof(CustomHeight);

        /// <summary>
        /// Auto Expand
        /// </summary>
        public const string AutoExpand = nameof(AutoExpand);

        /// <summary>
        /// Color Depth
        /// </summary>
        public const string ColorDepth = nameof(ColorDepth);

        /// <summary>
        /// Run As Admin
        /// </summary>
        public const string RunAsAdmin = nameof(RunAsAdmin);

        /// <summary>
        /// Local Clipboard Enabled
        /// </summary>
        public const string IsLocalClipboardEnabled = nameof(IsLocalClipboardEnabled);

        /// <summary>
        /// Local Drives Enabled
        /// </summary>
        public const string IsLocalDrivesEnabled = nameof(IsLocalDrivesEnabled);

        /// <summary>
        /// Local Printer Enabled
        /// </summary>
        public const string IsLocalPrinterEnabled = nameof(IsLocalPrinterEnabled);

        /// <summary>
        /// Local Smart Cards Enabled
        /// </summary>
        public const string IsLocalSmartCardsEnabled = nameof(IsLocalSmartCardsEnabled);
        /// <summary>
        /// Audio Playback
        /// </summary>
        public const string AudioPlayback = "Audio";

        /// <summary>
        /// Audio Recording
        /// </summary>
        public const string AudioRecording = "IsRecordAudio";

    }
}
