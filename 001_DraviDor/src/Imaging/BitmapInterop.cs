using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DraviDor.Imaging
{
    /// <summary>
    /// Moves pixels from GDI+ bitmaps into WPF bitmaps.
    /// </summary>
    public static class BitmapInterop
    {
        /// <summary>
        /// A frozen 96 dpi BGRA copy, so it shows at its pixel size and can cross threads. The
        /// source can be disposed afterwards.
        /// </summary>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            var data = bitmap.LockBits(
                new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                var source = BitmapSource.Create(
                    bitmap.Width,
                    bitmap.Height,
                    96,
                    96,
                    PixelFormats.Bgra32,
                    null,
                    data.Scan0,
                    data.Stride * bitmap.Height,
                    data.Stride);
                source.Freeze();
                return source;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Copies the 32-bit pixels of source into destination, over the area both share. A Bgr32
        /// destination ignores the alpha byte.
        /// </summary>
        public static void CopyPixels32(this Bitmap source, WriteableBitmap destination)
        {
            int width = Math.Min(source.Width, destination.PixelWidth);
            int height = Math.Min(source.Height, destination.PixelHeight);
            if (width <= 0 || height <= 0)
                return;

            var data = source.LockBits(
                new System.Drawing.Rectangle(0, 0, width, height),
                ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                destination.WritePixels(new Int32Rect(0, 0, width, height), data.Scan0, data.Stride * height, data.Stride);
            }
            finally
            {
                source.UnlockBits(data);
            }
        }
    }
}
