/*
 * Declares a disposable contract for converting WebM read from InputStream into H.264 on
 * OutputStream, with the same size, frame rate and hardware settings as the bitmap encoders but no
 * per-frame calls.
 */
using System;
using System.IO;

namespace Zendedex.Video.AVBlocks.Common
{
    public interface IWebMToH264Transcoder : IDisposable
    {
        Stream InputStream { get; set; }
        Stream OutputStream { get; set; }
        int InputWidth { get; set; }
        int InputHeight { get; set; }
        int OutputWidth { get; set; }
        int OutputHeight { get; set; }
        double InputFrameRate { get; set; }
        double OutputFrameRate { get; set; }
        bool EnableHardwareAcceleration { get; set; }
        void InitializeTranscoder();
        void FinalizeVideo();
        bool IsReady();
        bool IsLicensed();
    }
}
