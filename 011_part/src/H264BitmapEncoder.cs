/*
 * Encodes a series of WPF WriteableBitmap frames into an H.264 file through an AVBlocks
 * Transcoder. The caller sets the size, frame-rate and output-file properties, then calls
 * InitializeTranscoder. That call validates them and opens a transcoder with one raw-video input
 * socket and one H.264 output socket that writes to a file. AddFrame pushes each frame's pixels
 * with a timestamp taken from its index, and FinalizeVideo flushes and closes. Dispose releases
 * the transcoder.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using PrimoSoftware.AVBlocks;
using Zendedex.Video.AVBlocks.Common;

namespace Zendedex.Video.AVBlocks
{
    public class H264BitmapEncoder : IH264BitmapEncoder, IDisposable
    {
        /// <summary>
        /// Null until InitializeTranscoder runs, so AddFrame and FinalizeVideo refuse to work
        /// before it.
        /// </summary>
        private Transcoder _transcoder;

        public string OutputFile { get; set; }
        public int InputWidth { get; set; }
        public int InputHeight { get; set; }
        public int OutputWidth { get; set; }
        public int OutputHeight { get; set; }
        public double InputFrameRate { get; set; }
        public double OutputFrameRate { get; set; }
        /// <summary>
        /// When true, the output pin requests the Nvidia hardware encoder.
        /// </summary>
        public bool EnableHardwareAcceleration { get; set; }

        public void InitializeTranscoder()
        {
            // Any checked size or rate at zero or below, or a blank path, throws before any
            // library object is created.
            if (string.IsNullOrWhiteSpace(OutputFile) || InputWidth <= 0 || InputHeight <= 0 ||
                OutputWidth <= 0 || InputFrameRate <= 0 || OutputFrameRate <= 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("One or more invalid arguments are out of range. OutputFile={0}, InputWidth={1}, InputHeight={2}, OutputWidth={3}, InputFrameRate={4}, OutputFrameRate={5}",
                    OutputFile, InputWidth, InputHeight, OutputWidth, InputFrameRate, OutputFrameRate));
            }

            // Reading IsReady runs AvBlocksInitializer's static setup if it has not run yet.
            if (!AvBlocksInitializer.IsReady)
            {
                throw new AvBlocksException("AVBlocks Library failed to initialize");
            }

            // Both sockets are added before Open. Open fails, and its ErrorInfo is reported, if
            // the library cannot build the pipeline from them.
            _transcoder = new Transcoder();
            _transcoder.Inputs.Add(GetInputSocket(InputWidth, InputHeight, InputFrameRate));
            _transcoder.Outputs.Add(GetOutputSocket(OutputFile, OutputWidth, OutputHeight, OutputFrameRate));

            if (!_transcoder.Open())
            {
                throw new AvBlocksException("Failed to open transcoder: " + GetErrorMessage(_transcoder.Error));
            }
        }

        public void AddFrame(WriteableBitmap frame, int frameCount)
        {
            if (_transcoder == null)
            {
                throw new AvBlocksException("Transcoder must be initialized first");
            }

            try
            {
                using (var ms = new MemoryStream())
                {
                    // Rows are packed tightly with no padding. For Bgra32, (32 + 7) / 8 = 4 bytes
                    // per pixel, so a 1920-wide frame has a stride of 7680 bytes, and 1080 rows
                    // need 8,294,400 bytes.
                    int stride = frame.PixelWidth * ((frame.Format.BitsPerPixel + 7) / 8);
                    var pixels = new byte[stride * frame.PixelHeight];
                    frame.CopyPixels(pixels, stride, 0);

                    var inputMediaBuffer = new MediaBuffer(pixels);
                    // StartTime is in seconds and uses double division; frame 45 at an
                    // InputFrameRate of 30 starts at 1.5 s.
                    var mediaSample = new MediaSample {
                        StartTime = frameCount / InputFrameRate,
                        Buffer = inputMediaBuffer
                    };

                    // Index 0 is the single raw input socket added in InitializeTranscoder.
                    if (!_transcoder.Push(0, mediaSample))
                    {
                        throw new AvBlocksException(string.Format("Failed to add image {0} to video: {1}",
                            frameCount, GetErrorMessage(_transcoder.Error)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is rewrapped, including the detailed AvBlocksException above,
                // which is kept as the inner exception.
                throw new AvBlocksException(string.Format("Failed to add image {0} to video", frameCount), ex);
            }
        }

        public void FinalizeVideo()
        {
            if (_transcoder == null)
            {
                throw new AvBlocksException("Transcoder must be initialized first");
            }

            // Flush drains samples still held by the transcoder; only then is the session closed.
            if (!_transcoder.Flush())
            {
                throw new AvBlocksException("Failed to flush transcoder: " + GetErrorMessage(_transcoder.Error));
            }

            _transcoder.Close();
        }

        public bool IsReady()
        {
            return AvBlocksInitializer.IsReady;
        }

        public bool IsLicensed()
        {
            return AvBlocksInitializer.IsLicensed;
        }

        private string GetErrorMessage(ErrorInfo error)
        {
            return string.Format("Error={0} Facility={1}, Code={2}, Hint={3}", error.Message, error.Facility, error.Code, error.Hint);
        }

        private MediaSocket GetInputSocket(int width, int height, double frameRate)
        {
            // The raw input is described only by size, rate and progressive scan.
            var sampleInfo = new VideoStreamInfo {
                StreamType = StreamType.RawVideo,
                ScanType = ScanType.Progressive,
                FrameWidth = width,
                FrameHeight = height,
                FrameRate = frameRate
            };

            var pin = new MediaPin {
                StreamInfo = sampleInfo
            };
            // With no Stream and no File, samples reach this socket only through Push.
            var socket = new MediaSocket {
                StreamType = StreamType.RawVideo,
                Stream = null,
                File = null
            };
            socket.Pins.Add(pin);

            return socket;
        }

        private MediaSocket GetOutputSocket(string outputFile, int width, int height, double frameRate)
        {
            var sampleInfo = new VideoStreamInfo
            {
                StreamType = StreamType.H264Video,
                ScanType = ScanType.Progressive,
                ColorFormat = ColorFormat.YUV420P,
                FrameWidth = width,
                FrameHeight = height,
                FrameRate = frameRate
            };

            var pin = new MediaPin
            {
                StreamInfo = sampleInfo,
            };

            if (EnableHardwareAcceleration)
            {
                pin.Params.Add(Param.HardwareEncoder, HardwareEncoder.Nvidia);
            }

            // The path comes from OutputFile, which InitializeTranscoder already checked is not
            // blank.
            var socket = new MediaSocket
            {
                File = outputFile,
                StreamType = StreamType.File,
            };
            socket.Pins.Add(pin);

            return socket;
        }

        public void Dispose()
        {
            // Does nothing when InitializeTranscoder never ran.
            _transcoder?.Dispose();
        }
    }
}
