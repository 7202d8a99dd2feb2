using System;
using Drawing2D;
using System.Windows;
using DraviDor.Model;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DraviDor.Imaging;
using gdi = System.Drawing;
using gdidraw = System.Drawing.Drawing2D;

namespace DraviDor.Rendering.TrackRenderers
{
	/// <summary>
	/// Draws stored stop-motion frames through the frame provider; it holds nothing that needs
	/// disposing.
	/// </summary>
	public class StopMotionTrackRenderer : IDisposable
	{
		IRenderFactory factory;
		IFrameProvider frameProvider;

		public StopMotionTrackRenderer (IRenderFactory factory, IFrameProvider frameProvider)
		{
			this.factory = factory;
			this.frameProvider = frameProvider;
		}

		public void Dispose ()
		{

		}

		/// <summary>
		/// Draws the stored image of Frames[frame] over the whole target, flipped by the frame's
		/// transform. Unless dropAlpha is set, the frame's chroma key and mask shapes make parts
		/// of it transparent. An index outside the track or a missing image draws nothing.
		/// </summary>
		public void Render (IRenderTarget target, Project project, StopMotionTrack track, int frame, FrameQuality quality, bool dropAlpha)
		{
			if (frame < 0 || frame >= track.Frames.Count)
				return;

			Frame stored = track.Frames[frame];
			var image = frameProvider.GetFrame (project, stored, quality);
			if (image.IsNone)
				return;

			// The cached bitmap is shared, so it is only read here, and the reference is handed
			// back once the frame has been drawn.
			using (ResourceRef<gdi.Bitmap> imageRef = image.Value) {
				RenderChromaKeySettings chromaKey = null;
				IEnumerable<MaskShape> maskShapes = null;
				if (!dropAlpha) {
					// Same conversion as the live feed: a disabled key is passed as null.
					ChromaKeySettings setting = stored.ChromaKeySettings.Current;
					if (setting.Enabled)
						chromaKey = new RenderChromaKeySettings (setting.Tolerance, setting.Smoothing, setting.Color);
					maskShapes = stored.MaskShapes;
				}

				DrawImage (factory, target, imageRef.Value, stored.FrameTransform, chromaKey, maskShapes);
			}
		}

		/// <summary>
		/// Draws image over the whole target as the stop-motion frame editor lays a frame out: it
		/// is scaled to cover the target (GrowToAspect) and centred, so a 4:3 image on a 16:9
		/// target loses its top and bottom. The transform mirrors it about the centre. Polygon
		/// masks, given in the editor's drawing space (origin at the image centre, y from -1 to 1),
		/// are cut out to transparency, and a non-null chroma key fades pixels near its colour.
		/// The live renderer draws the camera feed through this too, so feed and frames line up.
		/// </summary>
		internal static void DrawImage (IRenderFactory factory, IRenderTarget target, gdi.Bitmap image,
			CaptureFeedTransform transform, RenderChromaKeySettings chromaKey, IEnumerable<MaskShape> maskShapes)
		{
			int width = target.PixelWidth;
			int height = target.PixelHeight;
			if (width <= 0 || height <= 0 || image.Width <= 0 || image.Height <= 0)
				return;

			Size cover = new Size (width, height).GrowToAspect (new Size (image.Width, image.Height));
			Vector offset = new Vector (-(cover.Width - width) / 2, -(cover.Height - height) / 2);

			using (var bitmap = new gdi.Bitmap (width, height, gdi.Imaging.PixelFormat.Format32bppArgb)) {
				using (var graphics = gdi.Graphics.FromImage (bitmap))
				using (var attributes = new gdi.Imaging.ImageAttributes ()) {
					// SourceCopy replaces the cleared pixels with the image's own, and writes the
					// transparent mask fill instead of blending it.
					graphics.CompositingMode = gdidraw.CompositingMode.SourceCopy;
					graphics.Clear (gdi.Color.Transparent);
					graphics.InterpolationMode = gdidraw.InterpolationMode.HighQualityBilinear;
					graphics.PixelOffsetMode = gdidraw.PixelOffsetMode.Half;
					// Mirrored edges keep the scaled image from fading at its border.
					attributes.SetWrapMode (gdidraw.WrapMode.TileFlipXY);

					// The unit square is mirrored first, then stretched over the cover rectangle;
					// its corners (0,0), (1,0) and (0,1) give where the image's upper-left,
					// upper-right and lower-left corners land.
					bool flipHorizontal = transform == CaptureFeedTransform.FlipHorizontal || transform == CaptureFeedTransform.Rotate180;
					bool flipVertical = transform == CaptureFeedTransform.FlipVertical || transform == CaptureFeedTransform.Rotate180;
					System.Windows.Media.Matrix unitToPixels = StoredRenderer.MirrorMatrix (flipHorizontal, flipVertical);
					unitToPixels.Scale (cover.Width, cover.Height);
					unitToPixels.Translate (offset.X, offset.Y);
					gdi.PointF[] corners = new[] { new Point (0, 0), new Point (1, 0), new Point (0, 1) }
						.Select (p => ToGDI (unitToPixels.Transform (p)))
						.ToArray ();
					graphics.DrawImage (image, corners, new gdi.RectangleF (0, 0, image.Width, image.Height), gdi.GraphicsUnit.Pixel, attributes);

					if (maskShapes != null)
						CutMasks (graphics, maskShapes, cover, offset);
				}

				if (chromaKey != null)
					ApplyChromaKey (bitmap, chromaKey);

				var copiedBitmap = factory.AllocBitmap (bitmap.Width, bitmap.Height);
				GDIInterop.CopyFromGDI (bitmap, copiedBitmap);
				target.DrawRectangle (new Rect (0, 0, width, height), new TextureBrush (copiedBitmap));
				factory.Free (copiedBitmap);
			}
		}

		/// <summary>
		/// Fills every polygon mask with transparency. The mapping is the frame editor's
		/// DrawingToScreen: shift by (aspect, 1), scale by half the cover height, then move by the
		/// centring offset. Only polygons are known; other shapes, and polygons of fewer than
		/// three points, cut nothing.
		/// </summary>
		private static void CutMasks (gdi.Graphics graphics, IEnumerable<MaskShape> maskShapes, Size cover, Vector offset)
		{
			var drawingToPixels = System.Windows.Media.Matrix.Identity;
			drawingToPixels.Translate (cover.Width / cover.Height, 1);
			drawingToPixels.Scale (cover.Height / 2, cover.Height / 2);
			drawingToPixels.Translate (offset.X, offset.Y);

			using (var clear = new gdi.SolidBrush (gdi.Color.Transparent)) {
				foreach (PolygonMaskShape polygon in maskShapes.OfType<PolygonMaskShape> ()) {
					if (polygon.Points.Count < 3)
						continue;

					// The alternate fill mode is even-odd, the same rule as the shape's hit test.
					gdi.PointF[] points = polygon.Points.Select (p => ToGDI (drawingToPixels.Transform (p))).ToArray ();
					graphics.FillPolygon (clear, points, gdidraw.FillMode.Alternate);
				}
			}
		}

		/// <summary>
		/// Scales each pixel's alpha by its distance from the key colour, measured in RGB with each
		/// channel from 0 to 1 and divided by the square root of 3, so the distance also runs from
		/// 0 to 1 like Tolerance and Smoothing. Up to Tolerance the pixel becomes transparent, from
		/// Tolerance + Smoothing it is kept, and in between the alpha rises linearly.
		/// </summary>
		private static void ApplyChromaKey (gdi.Bitmap bitmap, RenderChromaKeySettings settings)
		{
			double keyRed = settings.Color.R / 255.0;
			double keyGreen = settings.Color.G / 255.0;
			double keyBlue = settings.Color.B / 255.0;
			double inner = Math.Max (0.0, settings.Tolerance);
			double outer = inner + Math.Max (0.0, settings.Smoothing);
			double outerSquared = outer * outer * 3.0;

			var data = bitmap.LockBits (new gdi.Rectangle (0, 0, bitmap.Width, bitmap.Height),
				gdi.Imaging.ImageLockMode.ReadWrite, gdi.Imaging.PixelFormat.Format32bppArgb);
			try {
				var pixels = new byte[data.Stride * bitmap.Height];
				Marshal.Copy (data.Scan0, pixels, 0, pixels.Length);

				for (int y = 0; y < bitmap.Height; y++) {
					int row = y * data.Stride;
					for (int x = 0; x < bitmap.Width; x++) {
						// Bytes are B, G, R, A in memory.
						int i = row + x * 4;
						double blue = pixels[i] / 255.0 - keyBlue;
						double green = pixels[i + 1] / 255.0 - keyGreen;
						double red = pixels[i + 2] / 255.0 - keyRed;
						double squared = red * red + green * green + blue * blue;
						if (squared >= outerSquared)
							continue;

						// With zero smoothing outer equals inner, so no pixel reaches the division.
						double distance = Math.Sqrt (squared / 3.0);
						double keep = distance <= inner ? 0.0 : (distance - inner) / (outer - inner);
						pixels[i + 3] = (byte)Math.Round (pixels[i + 3] * keep);
					}
				}

				Marshal.Copy (pixels, 0, data.Scan0, pixels.Length);
			} finally {
				bitmap.UnlockBits (data);
			}
		}

		private static gdi.PointF ToGDI (Point point)
		{
			return new gdi.PointF ((float)point.X, (float)point.Y);
		}
	}
}
