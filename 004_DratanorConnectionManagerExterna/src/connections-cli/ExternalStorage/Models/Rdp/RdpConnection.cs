/*
 * Models the settings read from one .rdp file, with display size, colour depth, redirection flags
 * and audio mode held as typed values.
 */
namespace Dratanor.ConnectionManager.ExternalStorage.Models.Rdp
{
    internal sealed class RdpConnection
    {
        // Full address: host[:port]
        public string FullAddress { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        /// <summary>
        /// Each member's value equals its bit count, so a parsed number casts straight to a member;
        /// a number with no member still casts and is kept.
        /// </summary>
        public enum SessionBPPs
            {
                BPP_8   =  8,
                BPP_15  = 15,
                BPP_16  = 16,
                BPP_24  = 24,
                BPP_32  = 32
            }
        public SessionBPPs SessionBPP { get; set; }
        /// <summary>
        /// The redirect fields hold the raw integer from the file and stay 0 when their key is
        /// absent.
        /// </summary>
        public int RedirectClipboards { get; set; }
        public int RedirectDrives { get; set; }
        public int RedirectPrinters { get; set; }
        public int RedirectSmartCards { get; set; }
        /// <summary>
        /// Members carry the numeric codes 0, 1 and 2, so the parsed file value casts directly.
        /// </summary>
        public enum AudioModes
            {
                Local   = 0,
                Remote  = 1,
                Disable = 2    
            }
        public AudioModes AudioMode { get; set; }
        public int AudioCaptureMode { get; set; }
    }
}
