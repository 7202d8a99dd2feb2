/*
 * A WPF BitmapSource whose pixels come from a callback rather than from stored data. It reports a
 * fixed size, the Bgr32 format and 96 DPI. Each CopyPixels call renders a new System.Drawing
 * bitmap through the callback and copies the requested rectangle out, so nothing is cached and
 * every copy renders again. Without a callback, the pixels array is left as it was.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace DraviDor.ViewModel
{
    public class ProxyBitmapSource : BitmapSource
    {
        public override PixelFormat Format {
            get { return PixelFormats.Bgr32; }
        }

        private int pixelWidth;
        public override int PixelWidth {
            get { return pixelWidth; }
        }

        private int pixelHeight;
        public override int PixelHeight {
            get { return pixelHeight; }
        }
        
        public override double DpiX {
            get { return 96; }
        }

        public override double DpiY {
            get { return 96; }
        }

        public override BitmapPalette Palette {
            get { return null; }
        }

        public override event EventHandler<ExceptionEventArgs> DecodeFailed;

        public ProxyBitmapSource() : this(320, 200, null)
        {

        }

        Action<System.Drawing.Bitmap> render;
        public ProxyBitmapSource(int pixelWidth, int pixelHeight, Action<System.Drawing.Bitmap> render)
        {
            this.pixelWidth = pixelWidth;
            this.pixelHeight = pixelHeight;
            this.render = render;
        }

        /// <summary>
        /// Size and callback are plain fields, so an instance made here gets the 320x200 default
        /// and no render callback.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new ProxyBitmapSource();
        }
        
        public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
        {
            if (render != null) {
                // Format32bppRgb uses 4 bytes per pixel, matching Bgr32, which is why the offsets
                // below multiply by 4.
                var img = new System.Drawing.Bitmap(pixelWidth, pixelHeight, 
                    System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                render(img);
                var data = img.LockBits(
                        new System.Drawing.Rectangle(0, 0, img.Width, img.Height),
                        System.Drawing.Imaging.ImageLockMode.ReadOnly, img.PixelFormat);

                // Each requested row starts at offset plus its row within sourceRect times stride.
                for (int y = sourceRect.Y; y < sourceRect.Y + sourceRect.Height; y++) {
                    // Row y times the bitmap stride, plus 4 bytes per column up to X. For example,
                    // at X=10 and y=3 with a 1280-byte stride, the offset is 3*1280+40 = 3880.
                    var src = IntPtr.Add(data.Scan0, y * data.Stride + sourceRect.X * 4);
                    var dst = offset + (y - sourceRect.Y) * stride;
                    // Copies Width*4 bytes per row into the pixels array, which is cast to byte[].
                    System.Runtime.InteropServices.Marshal.Copy(src, (byte[])pixels, dst, sourceRect.Width * 4);
                }

                img.Dispose();
            }
        }
    }
}
