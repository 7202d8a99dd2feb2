using System.Drawing;

namespace DraviDor
{
    public static class ImageBytes
    {
        /// <summary>
        /// Memory the bitmap's pixels take, used as a cache weight: 640x360 at 32 bits is 921600
        /// bytes.
        /// </summary>
        public static long GetImageBytes(this Bitmap bitmap)
        {
            return (long)bitmap.Width * bitmap.Height * Image.GetPixelFormatSize(bitmap.PixelFormat) / 8;
        }
    }
}
