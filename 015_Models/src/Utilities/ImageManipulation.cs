/*
 * Pixel-level routines for comparing and combining images. They convert between System.Drawing
 * bitmaps and WPF bitmap sources, scale or center images to a common size, mark differing pixels
 * and overlay them on a master. WPF objects are created, locked, unlocked and dirtied through
 * their handle's BitmapInvoker, while the pointer loops over back buffers run on the calling
 * thread between the Lock and Unlock calls. The difference and union routines check for Bgra32 and
 * matching sizes through ContractSlim before touching any buffer. A typical flow makes the
 * secondary image transparent except where it differs, then copies its opaque pixels onto the
 * master and reports a percentage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Drawing.Point;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace Zendedex.ImageDifference
{
    public static class ImageManipulation
    {
        /// <summary>
        /// Native C runtime memory routines called through P/Invoke; they compare rows, copy rows
        /// and clear buffers.
        /// </summary>
        [DllImport( "msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl )]
        private static extern int MemCmp( IntPtr b1, IntPtr b2, UIntPtr count );

        [DllImport( "msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl )]
        private static extern IntPtr MemCpy( IntPtr dest, IntPtr src, UIntPtr count );

        [DllImport( "msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl )]
        private static extern IntPtr MemSet( IntPtr dest, int c, int byteCount );

        /// <summary>
        /// Decodes an in-memory image and hands it to act. The stream is disposed as soon as act
        /// returns, so act must finish any work that reads from it.
        /// </summary>
        private static void WrapBitmapImage( byte[] data, Action<BitmapImage> act )
        {
            using ( var stream = new MemoryStream( data ) )
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();

                act( image );
            }
        }

        /// <summary>
        /// Rewrites secondary in place into a difference mask against master and returns it; master
        /// is only read. Both bitmaps are locked through the shared invoker before their back
        /// buffers are walked, and unlocked afterwards.
        /// </summary>
        public static unsafe WriteableBitmapHandle DifferenceUsingTransparency( WriteableBitmapHandle master,
                                                                                WriteableBitmapHandle secondary,
                                                                                FormatConversion formats )
        {
            //Acquire Locks
            ContractSlim.Assume( formats.OutputMediaFormat == PixelFormats.Bgra32, "master.Width == difference.Width" );
            ContractSlim.Assume( master.Format == PixelFormats.Bgra32, "master.Width == difference.Width" );
            ContractSlim.Assume( master.Width == secondary.Width, "master.Width == difference.Width" );
            ContractSlim.Assume( master.Height == secondary.Height, "master.Height == difference.Height" );
            ContractSlim.Assume( master.Format == formats.OutputMediaFormat, "master.Format == formats.OutputMediaFormat" );
            ContractSlim.Assume( master.Invoker == secondary.Invoker, "master.Invoker == secondary.Invoker" );

            var invoker = master.Invoker;

            invoker.Invoke( master, writeable => writeable.Lock() );
            invoker.Invoke( secondary, writeable => writeable.Lock() );

            // Bytes per pixel is derived from the stride, e.g. width 100 with a 400-byte Bgra32
            // stride gives 4. byteCount spans every row of the buffer.
            var bytesPerPixel = master.BackBufferStride / master.Width;
            var byteCount = master.BackBufferStride * master.Height;

            var bufferMasterPtr = (byte*)master.BackBuffer.ToPointer();
            var bufferNewPtr = (byte*)secondary.BackBuffer.ToPointer();
            var position = 0;
            while ( position < byteCount )
            {
                var newPixel = (uint*)( bufferNewPtr + position );

                // On little-endian hardware a Bgra32 pixel read as a uint has blue in the low byte
                // and alpha in the high byte, so the mask compares colour and ignores alpha.
                var master32 = ( *(uint*)( bufferMasterPtr + position ) ) & 0x00FFFFFF;
                var new32 = ( *newPixel ) & 0x00FFFFFF;
                // Example: master 0xFF102030 and secondary 0x80102030 compare equal, so the
                // secondary pixel becomes 0x00000000. A secondary pixel of 0x80102031 differs and
                // becomes 0xFF102031.
                if ( master32 != new32 )
                {
                    //Pixel was different set color as-is keep full opaqueness
                    *newPixel = new32 | 0xFF000000;
                }
                else
                {
                    //Pixel same make completely transparent
                    //Background Color or Border
                    //will come from XAML
                    *newPixel = 0x00000000;
                }

                position += bytesPerPixel;
            }

            // Marking the whole area dirty makes WPF pick up the rewritten back buffer once it is
            // unlocked.
            invoker.Invoke( secondary, writeable => writeable.AddDirtyRect( new Int32Rect( 0, 0, secondary.Width, secondary.Height ) ) );

            invoker.Invoke( master, writeable => writeable.Unlock() );
            invoker.Invoke( secondary, writeable => writeable.Unlock() );

            return secondary;
        }

        /// <summary>
        /// Overlays a mask produced by DifferenceUsingTransparency onto master in place and returns
        /// master. The share of changed pixels is reported through diffPercentage.
        /// </summary>
        public static unsafe WriteableBitmapHandle UnionUsingTransparency( WriteableBitmapHandle master,
                                                                           WriteableBitmapHandle difference,
                                                                           FormatConversion formats,
                                                                           out int diffPercentage )
        {
            ContractSlim.Assume( master.Format == PixelFormats.Bgra32, "master.Width == difference.Width" );
            ContractSlim.Assume( formats.OutputMediaFormat == PixelFormats.Bgra32, "master.Width == difference.Width" );
            ContractSlim.Assume( master.Width == difference.Width, "master.Width == difference.Width" );
            ContractSlim.Assume( master.Height == difference.Height, "master.Height == difference.Height" );
            ContractSlim.Assume( master.Format == formats.OutputMediaFormat, "master.Format == formats.OutputMediaFormat" );
            ContractSlim.Assume( master.Invoker == difference.Invoker, "master.Invoker == difference.Invoker" );

            var invoker = master.Invoker;

            invoker.Invoke( master, writeable => writeable.Lock() );
            invoker.Invoke( difference, writeable => writeable.Lock() );

            var bytesPerPixel = master.BackBufferStride / master.Width;
            var byteCount = master.Height * master.BackBufferStride;

            var bufferMasterPtr = (byte*)master.BackBuffer.ToPointer();
            var bufferDifferencePtr = (byte*)difference.BackBuffer.ToPointer();

            var pixelDifferences = 0;

            for ( var position = 0; position < byteCount; position += bytesPerPixel )
            {
                var diff = *(uint*)( bufferDifferencePtr + position );
                // Only fully opaque mask pixels count as changes; transparent and partly
                // transparent ones leave the master pixel as it was.
                if ( ( diff & 0xFF000000 ) == 0xFF000000 )
                {
                    //Pixel was different set master normally
                    *(int*)( bufferMasterPtr + position ) = (int)diff;
                    pixelDifferences++;
                }
            }

            // Integer truncation applies: 1,000 changed pixels in a 200 by 100 image gives 1000 /
            // 20000 * 100 = 5, while a single changed pixel gives 0.
            diffPercentage = (int)( ( pixelDifferences / (double)( master.Width * master.Height ) ) * 100 );

            invoker.Invoke( master, writeable => writeable.AddDirtyRect( new Int32Rect( 0, 0, master.Width, master.Height ) ) );

            invoker.Invoke( master, writeable => writeable.Unlock() );
            invoker.Invoke( difference, writeable => writeable.Unlock() );

            return master;
        }

        /// <summary>
        /// Copies a WPF source into a new System.Drawing bitmap in OutputDrawingFormat. The source
        /// must already be in OutputMediaFormat, because the pixels are copied without any
        /// conversion.
        /// </summary>
        public static Bitmap GetBitmap( BitmapSourceHandle handle, FormatConversion formats )
        {
            ContractSlim.Assume( handle.Format == formats.OutputMediaFormat, "handle.Format == formats.OutputMediaFormat" );

            var invoker = handle.Invoker;
            // The bitmap is constructed on the invoker thread and comes back as object, so dynamic
            // turns it back into a Bitmap.
            Bitmap convertedImage = (dynamic)invoker.Invoke( handle, source => new Bitmap( source.PixelWidth, source.PixelHeight, formats.OutputDrawingFormat ) );

            // Locking write-only exposes Scan0 and the GDI+ stride, which the copy below uses as
            // its target buffer and row pitch.
            var data = convertedImage.LockBits( new Rectangle( Point.Empty, convertedImage.Size ), ImageLockMode.WriteOnly,
                                                formats.OutputDrawingFormat );

            // Int32Rect.Empty copies the whole source. The buffer size and row pitch come from the
            // GDI+ bitmap, so the media and drawing formats need matching pixel layouts.
            invoker.Invoke( handle,
                            source =>
                            source.CopyPixels( Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride ) );
            convertedImage.UnlockBits( data );

            return convertedImage;
        }

        /// <summary>
        /// Same copy as the handle overload, but run directly on the calling thread, which must
        /// therefore be allowed to access source.
        /// </summary>
        public static Bitmap GetBitmap( BitmapSource source, System.Drawing.Imaging.PixelFormat bitmapFormat,
                                        PixelFormat mediaFormat )
        {
            ContractSlim.Assume( source.Format == mediaFormat, "source.Format == bitmapFormat" );
            var convertedImage = new Bitmap( source.PixelWidth, source.PixelHeight, bitmapFormat );

            var data = convertedImage.LockBits( new Rectangle( Point.Empty, convertedImage.Size ), ImageLockMode.WriteOnly,
                                                bitmapFormat );
            source.CopyPixels( Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride );
            convertedImage.UnlockBits( data );

            return convertedImage;
        }

        /// <summary>
        /// Builds a WPF bitmap source from a locked System.Drawing bitmap. The pixels are tagged
        /// with InputMediaFormat and the bitmap's own resolution.
        /// </summary>
        public static BitmapSourceHandle GetBitmapSource( BitmapInvoker invoker, Bitmap bitmap, FormatConversion formats )
        {
            ContractSlim.Assume( formats.InputDrawingFormat == bitmap.PixelFormat, "formats.InputDrawingType == bitmap.PixelFormat" );

            var bmpData = bitmap.LockBits( new Rectangle( 0, 0, bitmap.Width, bitmap.Height ), ImageLockMode.ReadOnly,
                                           bitmap.PixelFormat );

            // Creation runs on the invoker thread, so the new source belongs to that thread. The
            // bitmap stays locked until Create returns, which keeps Scan0 valid while it is read.
            BitmapSourceHandle source = (dynamic)invoker.Invoke( () =>
                                         BitmapSource.Create( bmpData.Width, bmpData.Height, bitmap.HorizontalResolution,
                                                              bitmap.VerticalResolution, formats.InputMediaFormat, null,
                                                              bmpData.Scan0,
                                                              bmpData.Stride * bmpData.Height, bmpData.Stride ).ToHandle( invoker ) );


            bitmap.UnlockBits( bmpData );
            return source;
        }

        /// <summary>
        /// Centers toBox on the context's canvas and returns the canvas handle. Because the canvas
        /// is shared, a later call with the same context overwrites this result.
        /// </summary>
        public static WriteableBitmapHandle BoxImage( BoxingContext context, WriteableBitmapHandle toBox )
        {
            ContractSlim.Assume( toBox.Format == context.Handle.Format, "toBox.Format == context.Handle.Format" );

            var invoker = toBox.Invoker;
            // When the sizes already match no canvas is needed, so the input is returned
            // unchanged.
            if ( context.Handle.Width == toBox.Width && context.Handle.Height == toBox.Height )
            {
                return toBox;
            }

            // Offsets use integer halves: a canvas 100 wide and an image 81 wide give 50 - 40 = 10
            // pixels from the left edge.
            var offsetX = context.Handle.Width / 2 - toBox.Width / 2;
            var offsetY = context.Handle.Height / 2 - toBox.Height / 2;

            // Bytes per pixel comes from the image's stride and is reused for the canvas; the
            // format check above keeps the two consistent.
            var bytesPerPixel = toBox.BackBufferStride / toBox.Width;

            //Lock Resources
            invoker.Invoke( context.Handle, writeable => writeable.Lock() );
            invoker.Invoke( toBox, writeable => writeable.Lock() );

            var bufferFromPtr = toBox.BackBuffer;
            var fromStride = toBox.BackBufferStride;

            var toStride = context.Handle.BackBufferStride;

            //Set Default Colour
            MemSet( context.Handle.BackBuffer, 0, context.Handle.Height * context.Handle.BackBufferStride );
            // Rows are copied one at a time because the canvas and the image have different
            // strides. Each copy moves only the image's width in bytes, leaving the zeroed border
            // around it.
            for ( var i = 0; i < toBox.Height; i++ )
            {
                var rowFrom = bufferFromPtr + i * fromStride;
                var rowTo = context.Handle.BackBuffer + ( offsetY + i ) * toStride + offsetX * bytesPerPixel;

                MemCpy( rowTo, rowFrom, (UIntPtr)( toBox.Width * bytesPerPixel ) );
            }

            invoker.Invoke( context.Handle,
                            writeable =>
                            writeable.AddDirtyRect( new Int32Rect( 0, 0, writeable.PixelWidth, writeable.PixelHeight ) ) );

            invoker.Invoke( context.Handle, writeable => writeable.Unlock() );
            invoker.Invoke( toBox, writeable => writeable.Unlock() );

            return context.Handle;
        }

        /// <summary>
        /// Convenience overload that allocates a fresh canvas on every call, so its result is not
        /// shared with other calls.
        /// </summary>
        public static WriteableBitmapHandle BoxImage( WriteableBitmapHandle imageToBox, int width, int height,
                                                      FormatConversion formats )
        {
            return BoxImage( BoxingContext.Create( width, height, formats, imageToBox.Invoker ), imageToBox );
        }

        /// <summary>
        /// Brings an image to a target size. Equal sizes pass through, differences under two pixels
        /// in both directions are cropped, and anything else is scaled uniformly.
        /// </summary>
        public static WriteableBitmapHandle ScaleImage( WriteableBitmapHandle imageToScale, int width, int height,
                                                        FormatConversion formats )
        {
            if ( imageToScale.Width == width && imageToScale.Height == height )
            {
                return imageToScale;
            }
            // Cropping never enlarges: 101x100 to 100x100 crops to 100x100, but 99x100 to 100x100
            // stays 99x100 because the rectangle takes the smaller value of each pair. This path
            // skips the format conversion applied below.
            if ( Math.Abs( imageToScale.Width - width ) < 2 && Math.Abs( imageToScale.Height - height ) < 2 )
            {
                //Crop Image
                return CreateWriteableBitmap( CreateCroppedBitmapSource( imageToScale, new Int32Rect( 0, 0, Math.Min( width, imageToScale.Width ), Math.Min( height, imageToScale.Height ) ) ) );
            }
            //Find the scale
            var scaleX = width * 1.0 / imageToScale.Width;
            var scaleY = height * 1.0 / imageToScale.Height;

            // The smaller ratio keeps the aspect ratio and fits inside the target, so one side can
            // fall short: 200x100 scaled to 100x100 uses 0.5 and yields 100x50.
            var scale = Math.Min( scaleX, scaleY );

            // The scaled image is converted to OutputMediaFormat with no palette and an alpha
            // threshold of 1 before it becomes writeable.
            var bitmap =
                    CreateWriteableBitmap(
                                          CreateFormatConvertedBitmap( CreateTransformedBitmapSource( imageToScale, scale ),
                                                                       formats, null, 1 ) );

            return bitmap;
        }

        /// <summary>
        /// Returns the percentage of rows whose bytes differ, comparing each full stride with
        /// memcmp. A single changed byte marks its whole row. Both buffers must match in
        /// dimensions, format and stride.
        /// </summary>
        public static int CalculateDifference( WriteableBitmapHandle a, WriteableBitmapHandle b )
        {
            ContractSlim.Assume( a.Width == b.Width, "a.Width == b.Width" );
            ContractSlim.Assume( a.Height == b.Height, "a.Height == b.Height" );
            ContractSlim.Assume( a.Format == b.Format, "a.Format == b.Format" );
            ContractSlim.Assume( a.BackBufferStride == b.BackBufferStride, "a.BackBufferStride == b.BackBufferStride" );

            int differentRows = 0;
            var rowCount = a.Height;
            var stride = a.BackBufferStride;
            for ( var i = 0; i < rowCount; i++ )
            {
                var rowPtrA = a.BackBuffer + i * stride;
                var rowPtrB = b.BackBuffer + i * stride;

                if ( MemCmp( rowPtrA, rowPtrB, new UIntPtr( (uint)stride ) ) != 0 )
                {
                    differentRows++;
                }
            }

            // The result is truncated: 3 differing rows out of 200 gives 1.5, returned as 1.
            return (int)( ( differentRows / (double)rowCount ) * 100 );
        }

        /// <summary>
        /// Decodes the stream into a BitmapImage on the invoker thread so the image belongs to that
        /// thread; the stream is not disposed here.
        /// </summary>
        public static BitmapSourceHandle CreateBitmapSourceFromStream( Stream stream, BitmapInvoker invoker )
        {
            return (dynamic)invoker.Invoke( () =>
                                   {
                                       var source = new BitmapImage();
                                       source.BeginInit();
                                       source.StreamSource = stream;
                                       source.EndInit();
                                       return source.ToHandle( invoker );
                                   } );
        }

        /// <summary>
        /// The target format is always formats.OutputMediaFormat, whatever the source format is;
        /// the conversion object is created on the invoker thread.
        /// </summary>
        public static BitmapSourceHandle CreateFormatConvertedBitmap( BitmapSourceHandle source, FormatConversion formats,
                                                                      BitmapPalette palette,
                                                                      double alphaThreshold )
        {
            return (dynamic)source.Invoker.Invoke( source,
                                          bitmapSource =>
                                          new FormatConvertedBitmap( bitmapSource, formats.OutputMediaFormat, palette,
                                                                     alphaThreshold ).ToHandle( source.Invoker ) );
        }

        public static BitmapSourceHandle CreateCroppedBitmapSource( BitmapSourceHandle source, Int32Rect dimensions )
        {
            return (dynamic)source.Invoker.Invoke( source,
                                          bitmapSource =>
                                          new CroppedBitmap( source.BitmapSource, dimensions ).ToHandle( source.Invoker ) );
        }

        /// <summary>
        /// ration scales both axes by the same factor, so 0.5 halves both the width and the height.
        /// </summary>
        public static BitmapSourceHandle CreateTransformedBitmapSource( BitmapSourceHandle source, double ration )
        {
            return (dynamic)source.Invoker.Invoke( source,
                                          bitmapSource =>
                                          {
                                              var transform = new ScaleTransform( ration, ration );
                                              return
                                                      new TransformedBitmap( source.BitmapSource, transform ).ToHandle(
                                                                                                                       source.Invoker );
                                          } );
        }

        /// <summary>
        /// Builds a writable bitmap from source on the invoker thread, giving the pointer routines
        /// above a back buffer to work on.
        /// </summary>
        public static WriteableBitmapHandle CreateWriteableBitmap( BitmapSourceHandle source )
        {
            return (dynamic)source.Invoker.Invoke( source,
                                          bitmapSource =>
                                          new WriteableBitmap( bitmapSource ).ToHandle( source.Invoker ) );
        }

        /// <summary>
        /// Allocates a blank writable bitmap in OutputMediaFormat; BoxingContext.Create uses this
        /// for its canvas.
        /// </summary>
        public static WriteableBitmapHandle CreateWriteableBitmap( BitmapInvoker invoker, int width, int height, double dpiX, double dpiY, FormatConversion formats, BitmapPalette palette )
        {
            return (dynamic)invoker.Invoke(
                                  () => new WriteableBitmap( width, height, dpiX, dpiY, formats.OutputMediaFormat, palette ).ToHandle( invoker ) );
        }
    }
}
