/*
 * Wraps a WriteableBitmap and a BitmapInvoker for the base handle, and reads the bitmap's back
 * buffer pointer and stride once at construction.
 */
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference
{
    public class WriteableBitmapHandle : BitmapSourceHandle
    {
        public WriteableBitmapHandle(WriteableBitmap writeable, 
            BitmapInvoker invoker) : base(writeable, invoker)
        {
            WriteableBitmap = writeable;
            BackBuffer = writeable.BackBuffer;
            // The stride is the number of bytes per pixel row in the back buffer.
            BackBufferStride = writeable.BackBufferStride;
        }

        internal WriteableBitmap WriteableBitmap { get; private set; }
        internal System.IntPtr BackBuffer { get; set; }
        internal int BackBufferStride { get; set; }
    }
}
