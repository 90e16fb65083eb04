using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    public static class BitmapExtensions
    {
        /// <summary>True when every pixel of the bitmap is black (reads the pixel bytes at once).</summary>
        public static bool IsAllBlackFast(this Bitmap bitmap)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[bitmap.Width * 4];
                for (var y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (var x = 0; x < row.Length; x += 4)
                    {
                        if (row[x] != 0 || row[x + 1] != 0 || row[x + 2] != 0)
                            return false;
                    }
                }

                return true;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
