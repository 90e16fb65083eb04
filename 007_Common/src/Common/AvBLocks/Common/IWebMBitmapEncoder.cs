/*
 * Declares a disposable contract for encoding WriteableBitmap frames as WebM into a
 * caller-supplied Stream. Unlike the H.264 encoder, it targets a Stream, adds Flush and has no
 * hardware switch.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Zendedex.Video.AVBlocks.Common
{
    public interface IWebMBitmapEncoder : IDisposable
    {
        Stream OutputStream { get; set; }
        int InputWidth { get; set; }
        int InputHeight { get; set; }
        int OutputWidth { get; set; }
        int OutputHeight { get; set; }
        double InputFrameRate { get; set; }
        double OutputFrameRate { get; set; }
        void InitializeTranscoder();
        void AddFrame(WriteableBitmap frame, int frameCount);
        void Flush();
        void FinalizeVideo();
        bool IsReady();
        bool IsLicensed();
    }
}
