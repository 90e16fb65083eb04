/*
 * Holds a reusable canvas bitmap for centering smaller images at a fixed size. Create allocates
 * that canvas at 96 DPI in the output format through the invoker.
 */
namespace Zendedex.ImageDifference
{
    public class BoxingContext
    {
        internal WriteableBitmapHandle Handle { get; set; }

        internal BoxingContext()
        {
        }

        public static BoxingContext Create( int width, int height, FormatConversion formats, BitmapInvoker invoker )
        {
            return new BoxingContext
                   {
                           Handle = ImageManipulation.CreateWriteableBitmap( invoker, width, height, 96.0, 96.0, formats,
                                                                             null )
                   };
        }
    }
}
