using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dratanor.ConnectionManager.Wpf.Video
{
    public sealed class LaunchedProcessScreenshotProvider : ILaunchedProcessScreenshotProvider
    {
        private const uint PW_RENDERFULLCONTENT = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hWnd, IntPtr hdcBlt, uint nFlags);

        public Bitmap CreateScreenshot(List<int> processIds, List<int> excludedProcessIds, bool getByCoordinates)
        {
            var windows = FindWindows(processIds, excludedProcessIds ?? new List<int>());
            if (windows.Count == 0)
            {
                return null;
            }

            var bounds = windows.Select(w => w.Value).Aggregate(Rectangle.Union);
            var screenshot = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(screenshot))
            {
                if (getByCoordinates)
                {
                    graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bounds.Size, CopyPixelOperation.SourceCopy);
                    return screenshot;
                }

                graphics.Clear(Color.Black);

                // EnumWindows lists the windows top first: paint from the bottom up
                for (var i = windows.Count - 1; i >= 0; i--)
                {
                    var rect = windows[i].Value;
                    using (var windowImage = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb))
                    {
                        using (var windowGraphics = Graphics.FromImage(windowImage))
                        {
                            var hdc = windowGraphics.GetHdc();
                            try
                            {
                                PrintWindow(windows[i].Key, hdc, PW_RENDERFULLCONTENT);
                            }
                            finally
                            {
                                windowGraphics.ReleaseHdc(hdc);
                            }
                        }

                        graphics.DrawImageUnscaled(windowImage, rect.Left - bounds.Left, rect.Top - bounds.Top);
                    }
                }
            }

            return screenshot;
        }

        private static List<KeyValuePair<IntPtr, Rectangle>> FindWindows(List<int> processIds, List<int> excludedProcessIds)
        {
            var windows = new List<KeyValuePair<IntPtr, Rectangle>>();
            EnumWindows((hWnd, lParam) =>
            {
                GetWindowThreadProcessId(hWnd, out var processId);
                if (!processIds.Contains((int)processId) || excludedProcessIds.Contains((int)processId))
                {
                    return true;
                }

                if (!IsWindowVisible(hWnd) || IsIconic(hWnd) || !GetWindowRect(hWnd, out var rect))
                {
                    return true;
                }

                var bounds = Rectangle.FromLTRB(rect.left, rect.top, rect.right, rect.bottom);
                if (bounds.Width > 0 && bounds.Height > 0)
                {
                    windows.Add(new KeyValuePair<IntPtr, Rectangle>(hWnd, bounds));
                }

                return true;
            }, IntPtr.Zero);

            return windows;
        }
    }
}
