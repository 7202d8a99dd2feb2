using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace DraviDor.View
{
    /// <summary>
    /// Represents a 2D image
    /// </summary>
    public class BitmapImage : Image
    {
        public static readonly DependencyProperty GDISourceProperty =
            DependencyProperty.Register("GDISource", typeof(System.Drawing.Bitmap), typeof(BitmapImage),
            new UIPropertyMetadata(null, (d, e) => ((BitmapImage)d).SourceChanged((System.Drawing.Bitmap)e.OldValue)));

        public System.Drawing.Bitmap GDISource
        {
            get { return (System.Drawing.Bitmap)GetValue(GDISourceProperty); }
            set { SetValue(GDISourceProperty, value); }
        }

        private System.Windows.Media.Imaging.WriteableBitmap wpfImage;
        

        void SourceChanged(System.Drawing.Bitmap oldValue)
        {
            // update this.source as a bitmap
            if (this.GDISource != null)
            {
                // The WriteableBitmap is reused while the size stays the same. A new one is made
                // only on first use or when the size changes.
                if (wpfImage == null || wpfImage.Width != this.GDISource.Width || wpfImage.Height != GDISource.Height) {
                    wpfImage = new WriteableBitmap(GDISource.Width, GDISource.Height, 96, 96, PixelFormats.Bgr32, null);
                }
                CopyPixels(GDISource, wpfImage);

                Source = wpfImage;
                InvalidateVisual();
            }
            else
            {
                Source = null;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Copies the pixels row by row. The source is locked as 32-bit RGB, which has the same
        /// layout as the Bgr32 target's back buffer whatever the source's own format, and each row
        /// is placed by the strides, which may differ or be negative for a bottom-up bitmap.
        /// </summary>
        private static void CopyPixels(System.Drawing.Bitmap source, WriteableBitmap target)
        {
            System.Drawing.Imaging.BitmapData data = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            // Both bitmaps stay locked for the whole copy. AddDirtyRect must be called while the
            // WriteableBitmap is locked.
            target.Lock();

            // Copy the pixels after locking
            for (int y = 0; y < data.Height; y++)
            {
                NativeMethods.CopyMemory(target.BackBuffer + y * target.BackBufferStride, data.Scan0 + y * data.Stride, (uint)(data.Width * 4));
            }
            // Marks the full image as changed, so WPF shows the new pixels after Unlock.
            target.AddDirtyRect(new Int32Rect(0, 0, source.Width, source.Height));

            target.Unlock();
            source.UnlockBits(data);
        }


        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        }
    }
}
