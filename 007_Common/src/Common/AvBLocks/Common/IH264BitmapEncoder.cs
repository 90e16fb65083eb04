/*
 * Declares a disposable contract for encoding WriteableBitmap frames into an H.264 video named by
 * OutputFile, with input and output sizes and frame rates, a hardware acceleration switch, and
 * setup, per-frame, finishing, readiness and licensing calls.
 */
using System;
using System.Windows.Media.Imaging;

namespace Zendedex.Video.AVBlocks.Common
{
    public interface IH264BitmapEncoder : IDisposable
    {
        string OutputFile { get; set; }
        int InputWidth { get; set; }
        int InputHeight { get; set; }
        int OutputWidth { get; set; }
        int OutputHeight { get; set; }
        double InputFrameRate { get; set; }
        double OutputFrameRate { get; set; }
        bool EnableHardwareAcceleration { get; set; }
        void InitializeTranscoder();
        void AddFrame(WriteableBitmap frame, int frameCount);
        void FinalizeVideo();
        bool IsReady();
        bool IsLicensed();
    }
}
