// Stand-in for the enumerations and parameter keys of PrimoSoftware AVBlocks (commercial codec library):
// only the values that Zendedex.Video.AVBlocks.x64 names.
namespace PrimoSoftware.AVBlocks
{
    public enum StreamType
    {
        Unknown,
        RawVideo,
        VP8Video,
        H264Video,
        Matroska,
        File
    }

    public enum ScanType
    {
        Unknown,
        Progressive
    }

    public enum ColorFormat
    {
        Unknown,
        YUV420P
    }

    public enum BitrateMode
    {
        Unknown,
        Vbr
    }

    public enum HardwareEncoder
    {
        None,
        Nvidia
    }

    public enum ErrorFacility
    {
        Success,
        Transcoder
    }

    public static class Param
    {
        public const string HardwareEncoder = "HardwareEncoder";
    }
}
