/*
 * Extension that turns a System.Drawing bitmap into a byte array through the converter's
 * ConvertTo, casting the result.
 */
using System.Drawing;

namespace Zendedex.ImageDifference
{
    public static class ImageConverterExtensionMethods
    {
        public static byte[] GetBytes( this ImageConverter converter, Bitmap image )
        {
            return (byte[])converter.ConvertTo( image, typeof( byte[] ) );
        }
    }
}
