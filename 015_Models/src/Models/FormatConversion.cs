/*
 * Pairs the WPF and System.Drawing pixel formats for incoming and outgoing images, so conversions
 * between the two libraries use matching layouts.
 */
using System.Windows.Media;

namespace Zendedex.ImageDifference
{
    public class FormatConversion
    {
        public PixelFormat InputMediaFormat { get; set; }
        public PixelFormat OutputMediaFormat { get; set; }
        public System.Drawing.Imaging.PixelFormat InputDrawingFormat { get; set; }
        public System.Drawing.Imaging.PixelFormat OutputDrawingFormat { get; set; }
    }
}
