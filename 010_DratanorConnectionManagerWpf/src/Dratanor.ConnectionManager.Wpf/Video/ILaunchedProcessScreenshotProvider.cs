using System.Collections.Generic;
using System.Drawing;

namespace Dratanor.ConnectionManager.Wpf.Video
{
    /// <summary>
    /// Takes the picture of the windows of the processes launched for an external application session.
    /// </summary>
    public interface ILaunchedProcessScreenshotProvider
    {
        /// <summary>
        /// Returns one bitmap covering the visible top-level windows of <paramref name="processIds"/>, without
        /// those of <paramref name="excludedProcessIds"/>, or null when none is visible. With
        /// <paramref name="getByCoordinates"/> the screen area under the windows is copied (for applications
        /// that do not paint into another device context); otherwise each window paints itself.
        /// </summary>
        Bitmap CreateScreenshot(List<int> processIds, List<int> excludedProcessIds, bool getByCoordinates);
    }
}
