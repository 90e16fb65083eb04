/*
 * Handle that pairs a WPF BitmapSource with the BitmapInvoker whose thread runs operations on it.
 * It also copies the source's pixel size, DPI and pixel format into its own properties when it is
 * constructed.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference
{
    public class BitmapSourceHandle
    {
        /// <summary>
        /// The image routines build every handle inside an invoker call, so these property reads
        /// happen on the invoker's thread.
        /// </summary>
        public BitmapSourceHandle( BitmapSource source, BitmapInvoker invoker )
        {
            BitmapSource = source;
            Width = source.PixelWidth;
            Height = source.PixelHeight;
            DpiX = source.DpiX;
            DpiY = source.DpiY;
            Format = source.Format;
            Invoker = invoker;
        }

        internal BitmapSource BitmapSource { get; private set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public PixelFormat Format { get; internal set; }
        internal double DpiX { get; set; }
        internal double DpiY { get; set; }
        internal BitmapInvoker Invoker { get; set; }
    }
}
