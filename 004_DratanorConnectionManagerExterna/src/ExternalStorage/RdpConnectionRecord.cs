namespace Mappings
{
    /// <summary>
    /// The settings of one .rdp file (as mstsc writes it) that the import reads.
    /// </summary>
    internal sealed class RdpConnectionRecord
    {
        public enum BitsPerPixel
        {
            Bpp8 = 8,
            Bpp15 = 15,
            Bpp16 = 16,
            Bpp24 = 24,
            Bpp32 = 32
        }

        public enum AudioMode
        {
            LocalPlayback = 0,
            RemotePlayback = 1,
            NoPlayback = 2
        }

        /// <summary>host[:port]</summary>
        public string FullAddress { get; set; }

        public string Username { get; set; }

        /// <summary>The "password 51" value: a DPAPI blob in hexadecimal.</summary>
        public string Password { get; set; }

        public int DesktopWidth { get; set; }

        public int DesktopHeight { get; set; }

        public BitsPerPixel SessionBPP { get; set; }

        public int RedirectClipboards { get; set; }

        public int RedirectDrives { get; set; }

        public int RedirectPrinters { get; set; }

        public int RedirectSmartCards { get; set; }

        public AudioMode AudioPlayback { get; set; }

        public int AudioCaptureMode { get; set; }
    }
}
