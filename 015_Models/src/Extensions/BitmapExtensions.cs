/*
 * Extension methods that pair a WPF bitmap with the BitmapInvoker that must run work on it. They
 * produce the handle types that the image routines pass around.
 */
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference
{
    internal static class BitmapExtensions
    {
        internal static BitmapSourceHandle ToHandle( this BitmapSource source, BitmapInvoker invoker )
        {
            return new BitmapSourceHandle( source, invoker );
        }

        internal static WriteableBitmapHandle ToHandle( this WriteableBitmap writeable, BitmapInvoker invoker )
        {
            return new WriteableBitmapHandle( writeable, invoker );
        }
    }
}
