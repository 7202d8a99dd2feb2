/*
 * Moves pixel data between System.Drawing bitmaps and the Drawing2D bitmap and render-target
 * types. Each copy locks the whole GDI bitmap through Lock, which returns a disposable handle, so
 * the using block unlocks the bitmap even if the copy throws. CopyFromGDI passes the locked
 * buffer's base address and stride to the destination along with a matching buffer format.
 * CopyToGDI lets the render target write straight into the locked buffer.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Drawing.Imaging;
using Drawing2D;

namespace DraviDor.Rendering
{
    public static class GDIInterop
    {
        /// <summary>
        /// Locks every pixel from (0,0) to the full width and height, in the bitmap's own pixel
        /// format, so the buffer matches the bitmap's layout with no conversion.
        /// </summary>
        private static GDILockHandle Lock(Bitmap bitmap, ImageLockMode lockMode)
        {
            var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), lockMode, bitmap.PixelFormat);
            return new GDILockHandle(bitmap, bitmapData);
        }

        /// <summary>
        /// Pairs a bitmap with its lock data. The isDisposed flag turns a second Dispose into a
        /// no-op rather than a second UnlockBits call on the same data.
        /// </summary>
        private class GDILockHandle : IDisposable
        {
            private Bitmap bitmap;
            private BitmapData data;
            private bool isDisposed = false;
            public BitmapData BitmapData { get { return data; } }

            public GDILockHandle(System.Drawing.Bitmap bitmap, BitmapData data)
            {
                this.bitmap = bitmap;
                this.data = data;
            }

            public void Dispose()
            {
                if (!isDisposed)
                {
                    bitmap.UnlockBits(data);
                    isDisposed = true;
                }
            }
        }

        public static void CopyFromGDI(Bitmap source, Drawing2D.IBitmap destination)
        {
            using (var handle = Lock(source, ImageLockMode.ReadOnly))
            {
                // Only 24-bit RGB and the three 32-bit formats are mapped. Any other pixel format
                // leaves the destination untouched and raises no error.
                if (source.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    destination.SetPixels(
                        handle.BitmapData.Scan0, 
                        handle.BitmapData.Stride, 
                        Drawing2D.BufferPixelFormat.RGB24);
                }
                else if (source.PixelFormat == PixelFormat.Format32bppArgb ||
                    source.PixelFormat == PixelFormat.Format32bppPArgb ||
                    source.PixelFormat == PixelFormat.Format32bppRgb)
                {
                    destination.SetPixels(
                        handle.BitmapData.Scan0,
                        handle.BitmapData.Stride,
                        Drawing2D.BufferPixelFormat.ARGB32);
                }
            }
        }

        public static void CopyToGDI(Drawing2D.IRenderTarget source, System.Drawing.Bitmap destination)
        {
            // The bitmap is locked write-only, so the buffer is not filled from its old pixels.
            // Copy is given only the base address.
            using (var handle = Lock(destination, ImageLockMode.WriteOnly))
            {
                source.Copy(handle.BitmapData.Scan0);
            }
        }
    }
}
