// Stand-in for the media description types of PrimoSoftware AVBlocks (commercial codec library):
// MediaSocket, MediaPin, VideoStreamInfo, MediaSample, MediaBuffer, ErrorInfo, as 011 fills and reads them.
using System.Collections.Generic;
using System.IO;

namespace PrimoSoftware.AVBlocks
{
    public class VideoStreamInfo
    {
        public StreamType StreamType { get; set; }
        public ScanType ScanType { get; set; }
        public ColorFormat ColorFormat { get; set; }
        public int FrameWidth { get; set; }
        public int FrameHeight { get; set; }
        public double FrameRate { get; set; }
        public BitrateMode BitrateMode { get; set; }
        public int Bitrate { get; set; }
    }

    public class MediaPin
    {
        public VideoStreamInfo StreamInfo { get; set; }
        public Dictionary<string, object> Params { get; } = new Dictionary<string, object>();
    }

    public class MediaSocket
    {
        public StreamType StreamType { get; set; }
        public Stream Stream { get; set; }
        public string File { get; set; }
        public List<MediaPin> Pins { get; } = new List<MediaPin>();
    }

    public class MediaBuffer
    {
        public MediaBuffer(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }

    public class MediaSample
    {
        public double StartTime { get; set; }
        public MediaBuffer Buffer { get; set; }
    }

    public class ErrorInfo
    {
        public string Message { get; set; }
        public ErrorFacility Facility { get; set; }
        public int Code { get; set; }
        public string Hint { get; set; }
    }
}
