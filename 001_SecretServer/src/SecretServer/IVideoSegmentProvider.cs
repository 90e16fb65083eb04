using System;
using Dratanor.ConnectionManager.SecretServer.Models;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Disposable object, that generates video segment that is sent towards the secretserver when session recording is active
    /// </summary>
    public interface IVideoSegmentProvider : IDisposable
    {
        /// <summary>
        /// screenshotBitmap is typed object, the same type CreateScreenshot returns. elapsedMs is
        /// in milliseconds.
        /// </summary>
        VideoSegment CreateVideoSegment(object screenshotBitmap, long elapsedMs);

        /// <summary>
        /// Used to create lastframe segment  - where last frame is  just the information about the last time session was updated.
        /// This is required to match secret server behavior
        /// </summary>
        /// <returns></returns>
        VideoSegment CreateLastVideoSegment();
    }
}
