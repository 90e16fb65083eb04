using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models;
using Microsoft.Extensions.Logging;
using ProtoBuf;
using Zendedex.ImageDifference;
using Zendedex.Video.AVBlocks;
using Zendedex.Video.AVBlocks.Common;

namespace Dratanor.ConnectionManager.Wpf.Video
{
    /// <summary>
    /// One per recorded Secret Server session (registered Reuse.Scoped, resolved from the session scope).
    /// Each screenshot (PNG/BMP bytes from the session view) becomes a frame of one WebM video that the
    /// AVBlocks encoder writes into a <see cref="RecordedStream"/>; a segment carries the stream operations
    /// recorded since the previous segment (protobuf list of <see cref="RecordedStreamOperation"/>, which
    /// <see cref="StreamReplayer"/> plays back onto a file), the frame as JPEG and the percentage of rows
    /// that changed against the previous frame.
    /// </summary>
    public sealed class VideoSegmentProvider : IVideoSegmentProvider
    {
        // SecretServerSessionBackgroundWork asks for one segment a second
        private const int FrameIntervalMilliseconds = 1000;
        private const double FrameRate = 1000.0 / FrameIntervalMilliseconds;
        private const int JpegQualityLevel = 75;

        private static readonly FormatConversion Formats = new FormatConversion
        {
            InputMediaFormat = PixelFormats.Bgra32,
            OutputMediaFormat = PixelFormats.Bgra32,
            InputDrawingFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb,
            OutputDrawingFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb
        };

        private readonly ILogger<VideoSegmentProvider> log;
        private readonly BitmapInvoker invoker = new BitmapInvoker();
        private readonly RecordedStream recordedStream = new RecordedStream();
        private IWebMBitmapEncoder encoder;
        private WriteableBitmapHandle lastFrame;
        private byte[] lastScreenshotJpeg;
        private int videoWidth;
        private int videoHeight;
        private bool disposed;

        public VideoSegmentProvider(ILoggerFactory loggerFactory)
        {
            log = loggerFactory.CreateLogger<VideoSegmentProvider>();
        }

        public VideoSegment CreateVideoSegment(object screenshotBitmap, long elapsedMs)
        {
            var frame = screenshotBitmap is byte[] imageData && imageData.Length > 0 ? DecodeFrame(imageData) : lastFrame;
            if (frame == null)
            {
                throw new InvalidOperationException("No screenshot was taken yet and there is no earlier frame to repeat");
            }

            if (encoder == null)
            {
                // YUV 4:2:0 needs even frame sizes
                videoWidth = frame.Width & ~1;
                videoHeight = frame.Height & ~1;
                encoder = new WebMBitmapEncoderFactory().GetEncoder(recordedStream, videoWidth, videoHeight, videoWidth, videoHeight, FrameRate, FrameRate);
                log.LogDebug("Video recording started at {0}x{1}, {2} fps", videoWidth, videoHeight, FrameRate);
            }

            frame = FitToVideo(frame);

            var imageDifferential = lastFrame == null ? 100 : ImageManipulation.CalculateDifference(lastFrame, frame);

            // frames are numbered by the time elapsed, so a skipped interval leaves a gap in the video
            var frameNumber = (int)(elapsedMs / FrameIntervalMilliseconds);
            invoker.Invoke(frame, writeable => encoder.AddFrame(writeable, frameNumber));
            encoder.Flush();

            if (!ReferenceEquals(frame, lastFrame))
            {
                lastScreenshotJpeg = (byte[])invoker.Invoke(frame, (Func<WriteableBitmap, object>)EncodeJpeg);
            }

            lastFrame = frame;

            return new VideoSegment
            {
                Content = SerializeRecordedOperations(),
                LatestScreenshotJpeg = lastScreenshotJpeg,
                ImageDifferential = imageDifferential
            };
        }

        public VideoSegment CreateLastVideoSegment()
        {
            encoder?.FinalizeVideo();

            return new VideoSegment
            {
                Content = SerializeRecordedOperations(),
                LatestScreenshotJpeg = lastScreenshotJpeg,
                ImageDifferential = 0
            };
        }

        public void Dispose()
        {
            // disposed by the background work when the recording stops, then again with the session scope
            if (disposed)
            {
                return;
            }

            disposed = true;
            encoder?.Dispose();
            encoder = null;
            lastFrame = null;
            recordedStream.Dispose();
            invoker.Dispose();
        }

        private WriteableBitmapHandle DecodeFrame(byte[] imageData)
        {
            using (var stream = new MemoryStream(imageData))
            {
                var source = ImageManipulation.CreateBitmapSourceFromStream(stream, invoker);
                if (source.Format != Formats.OutputMediaFormat)
                {
                    source = ImageManipulation.CreateFormatConvertedBitmap(source, Formats, null, 0);
                }

                return ImageManipulation.CreateWriteableBitmap(source);
            }
        }

        /// <summary>
        /// The video keeps the size of its first frame: a frame of another size is scaled into it keeping its
        /// aspect ratio and centred on a black box.
        /// </summary>
        private WriteableBitmapHandle FitToVideo(WriteableBitmapHandle frame)
        {
            if (frame.Width == videoWidth && frame.Height == videoHeight)
            {
                return frame;
            }

            var scaled = ImageManipulation.ScaleImage(frame, videoWidth, videoHeight, Formats);
            if (scaled.Width > videoWidth || scaled.Height > videoHeight)
            {
                // rounding of the scale may leave a pixel over, which BoxImage cannot take
                var crop = new System.Windows.Int32Rect(0, 0, Math.Min(scaled.Width, videoWidth), Math.Min(scaled.Height, videoHeight));
                scaled = ImageManipulation.CreateWriteableBitmap(ImageManipulation.CreateCroppedBitmapSource(scaled, crop));
            }

            return ImageManipulation.BoxImage(scaled, videoWidth, videoHeight, Formats);
        }

        private byte[] SerializeRecordedOperations()
        {
            List<RecordedStreamOperation> operations = recordedStream.GetRecordedOperations();
            using (var stream = new MemoryStream())
            {
                Serializer.Serialize(stream, operations);
                return stream.ToArray();
            }
        }

        private static object EncodeJpeg(WriteableBitmap bitmap)
        {
            var jpegEncoder = new JpegBitmapEncoder { QualityLevel = JpegQualityLevel };
            jpegEncoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                jpegEncoder.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
