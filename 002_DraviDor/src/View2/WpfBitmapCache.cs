using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace DraviDor.View2
{
    /// <summary>
    /// A cache for WriteableBitmaps. 
    /// </summary>
    public class WpfBitmapCache
    {
        PixelFormat pixelFormat;
        List<WriteableBitmap> allocated = new List<WriteableBitmap>();
        List<WriteableBitmap> freed = new List<WriteableBitmap>();

        public WpfBitmapCache(PixelFormat pixelFormat)
        {
            this.pixelFormat = pixelFormat;
        }

		/// <summary>
		/// Must be called at the start of each frame.
		/// </summary>
        public void StartFrame()
        {
            // Bitmaps left unclaimed through the whole previous frame are dropped here, so only
            // sizes reused frame to frame stay cached.
            freed.Clear();
            // Every bitmap handed out last frame becomes reusable, so callers must stop using them
            // once this runs.
            freed.AddRange(allocated);
            allocated.Clear();
        }

		/// <summary>
		/// Allocate a WriteableBitmap of a particular size and pixel format.
		/// </summary>
        public WriteableBitmap Alloc(int width, int height)
        {
            // Try to satisfy request by returning a previously used WriteableBitmap.
            WriteableBitmap chosen = freed.FirstOrDefault(x => x.PixelWidth == width && x.PixelHeight == height);
            if (chosen != null)
            {
                // Removing it from freed keeps one bitmap from being handed out twice in the same
                // frame.
                freed.Remove(chosen);
                allocated.Add(chosen);
                return chosen;
            }
            else // alocate a new WriteableBitmap
            {
                WriteableBitmap result = new WriteableBitmap(width, height, 96, 96, pixelFormat, null);
                allocated.Add(result);
                return result;
            }
        }
    }
}
