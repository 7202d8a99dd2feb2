/*
 * Keeps a fill image at full size beside a copy resampled to 640 pixels wide, and returns the copy
 * for render widths up to 640 and the full image above that. The bitmap passed in is kept as is,
 * not copied, and Dispose releases both bitmaps.
 */
using Drawing2D;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace DraviDor.Rendering.TrackRenderers
{
	public class CachedFillImage : IDisposable
	{
		public const int MaxSmallWidth = 640;

		public Bitmap FullSize { get; private set; }
		public Bitmap Small { get; private set; }

		public CachedFillImage (Bitmap original)
		{
			this.FullSize = original;
			this.Small = Resample (original, MaxSmallWidth);
		}

		public Bitmap ImageForWidth (int renderWidth)
		{
			if (renderWidth <= MaxSmallWidth) {
				return Small;
			} else {
				return FullSize;
			}
		}

		public long TotalByteCount ()
		{
			return FullSize.GetImageBytes () + Small.GetImageBytes ();
		}

		private static Bitmap Resample (Bitmap original, int newWidth)
		{
			// Height keeps the aspect ratio and is truncated: a 1920x1080 original gives 640x360.
			int newHeight = (int)((double)original.Height / original.Width * newWidth);
			Bitmap resampled = new Bitmap (newWidth, newHeight, PixelFormat.Format32bppArgb);
			using (Graphics graphics = Graphics.FromImage (resampled)) {
				graphics.DrawImage (original, 0, 0, resampled.Width, resampled.Height);
				return resampled;
			}
		}

		#region IDisposable implementation

		public void Dispose ()
		{
			FullSize.Dispose ();
			Small.Dispose ();
		}

		#endregion
	}
}
