/*
 * Renders the vector objects of a drawing track for one frame. Render clears a pooled GDI+ bitmap
 * and sets a transform that puts the origin at the centre and makes one unit half the bitmap
 * height. For each object shown on the frame it then builds a brush and pen, applies the key
 * frame's matrix and lets DrawShape fill and outline the ellipse, path or text. The result is
 * copied into a factory bitmap and drawn over the whole target. Image fills come from a static LRU
 * cache, sized in bytes and shared by all instances.
 */
using DraviDor.Model;
using Drawing2D;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using gdi = System.Drawing;
using gdidraw = System.Drawing.Drawing2D;

namespace DraviDor.Rendering.TrackRenderers
{
	public class DrawingTrackRenderer : IDisposable
	{
		/// <summary>
		/// Line widths are divided by this in drawing units, which are half the height: at 960
		/// pixels high one unit is 480 pixels, so a LineWidth of 1 draws 1 pixel.
		/// </summary>
		private const float LineWidthsPerHeight = 480;

		static LRUCache<string, CachedFillImage> imageCache;

		LRUPool<BufferSizeKey, gdi.Bitmap> gdiBitmapPool;
		IRenderFactory factory;

		public DrawingTrackRenderer (IRenderFactory factory, LRUPool<BufferSizeKey, gdi.Bitmap> gdiBitmapPool)
		{
			this.factory = factory;
			this.gdiBitmapPool = gdiBitmapPool;

			// Only the first renderer constructed creates the cache, and later ones reuse it. The
			// loader returns null for a missing file, and the size function counts both bitmaps of
			// an entry and null entries as zero bytes.
			if (imageCache == null)
				imageCache = new LRUCache<string, CachedFillImage> (
					CacheSettings.DrawingRendererImageCacheCapacity,
					delegate (string path) {
						if (!File.Exists (path))
							return null;

						// The file's bytes are read whole and decoded from memory. The image is
						// then redrawn into a 32-bit ARGB bitmap with the same resolution, so
						// DrawImageUnscaled copies it pixel for pixel.
						var uncached = (gdi.Bitmap)gdi.Image.FromStream (new MemoryStream (File.ReadAllBytes (path)));
						var cached = new gdi.Bitmap (uncached.Width, uncached.Height, gdi.Imaging.PixelFormat.Format32bppArgb);
						cached.SetResolution (uncached.HorizontalResolution, uncached.VerticalResolution);

						using (var g = gdi.Graphics.FromImage (cached)) {
							g.DrawImageUnscaled (uncached, 0, 0);
						}

						uncached.Dispose ();

						return new CachedFillImage (cached);
					},
					delegate (string path, CachedFillImage image) {
						if (image != null)
							return image.TotalByteCount ();
						else
							return 0;
					}
				);
		}

		public void Dispose ()
		{
			// The cache is static, so this acts on the entries every renderer instance shares.
			imageCache.Flush ();
		}

		private static gdi.Drawing2D.Matrix ToGDI (Matrix matrix)
		{
			return new gdi.Drawing2D.Matrix ((float)matrix.M11, (float)matrix.M12,
				(float)matrix.M21, (float)matrix.M22,
				(float)matrix.OffsetX, (float)matrix.OffsetY);
		}

		private static gdi.Color ToGDI (Color wpfColor)
		{
			return gdi.Color.FromArgb (wpfColor.A, wpfColor.R, wpfColor.G, wpfColor.B);
		}

		private static gdi.PointF ToGDI (Point wpfPoint)
		{
			return new gdi.PointF ((float)wpfPoint.X, (float)wpfPoint.Y);
		}

		public void Render (IRenderTarget target, Project project, DrawingTrack drawingTrack, int frame)
		{
			// Frames at or past the track length draw nothing and leave the target as it was.
			if (frame >= drawingTrack.Length.Current) {
				return;
			}

			gdi.Bitmap bitmap = gdiBitmapPool.Alloc (new BufferSizeKey (target.PixelWidth, target.PixelHeight));
			gdi.Size renderSize = new gdi.Size (bitmap.Width, bitmap.Height);

			using (gdi.Graphics graphics = gdi.Graphics.FromImage (bitmap)) {
				var savedTransform = graphics.Transform;
				// The pooled bitmap may still hold an earlier render, so it is cleared with
				// SourceCopy to write transparent pixels, then blending is switched back on for
				// the objects.
				graphics.CompositingMode = gdidraw.CompositingMode.SourceCopy;
				graphics.Clear (gdi.Color.Transparent);
				graphics.CompositingMode = gdidraw.CompositingMode.SourceOver;
				graphics.CompositingQuality = gdidraw.CompositingQuality.HighQuality;

				var normMatrix = new gdi.Drawing2D.Matrix ();
				// Scale is prepended, so points are scaled and then moved: on 1280x720, (0,0)
				// lands at (640,360) and (1,1) at (1000,720).
				normMatrix.Translate (renderSize.Width / 2, renderSize.Height / 2);
				normMatrix.Scale (renderSize.Height / 2, renderSize.Height / 2);
				graphics.Transform = normMatrix;

				foreach (DrawingObject obj in drawingTrack.Objects) {
					if (!obj.ShowOnFrame (frame))
						continue;

					gdi.Brush brush = null;
					if (obj.FillType.Current == DraviDor.Model.FillType.Color)
						brush = new gdi.SolidBrush (ToGDI (obj.FillColor.Current));
					else if (obj.FillType.Current == DraviDor.Model.FillType.Image) {
						if (obj.ImageResource.Current != null) {
							CachedFillImage fillImage = imageCache.Get (obj.ImageResource.Current.AbsolutePath);

							// Bitmaps up to 640 pixels wide take the small copy. An image that
							// cannot be loaded skips the whole object, outline included.
							gdi.Bitmap image = fillImage != null ? fillImage.ImageForWidth (bitmap.Width) : null;
							if (image == null)
								continue;

							var imageBrush = new gdi.TextureBrush (image);
							var imageTransform = new gdi.Drawing2D.Matrix ();
							// Scaling the texture by its reciprocal size maps the whole image onto
							// the unit square of the object's own space, where the object matrix
							// then places it.
							imageTransform.Scale (1f / image.Width, 1f / image.Height);
							imageBrush.Transform = imageTransform;
							brush = imageBrush;
						}
					}

					var linePen = new gdi.Pen (ToGDI (obj.LineColor.Current), (float)obj.LineWidth.Current / LineWidthsPerHeight);

					var savedState = graphics.Save ();
					gdi.Drawing2D.Matrix objectMatrix = ToGDI (obj.GetKeyFrame (frame).GetMatrix ());
					try {
						// Objects whose matrix has M11 or M22 equal to zero, or any NaN element,
						// are not drawn. An exception while drawing one object is discarded, and
						// the saved state is still restored so the next object starts from the
						// normalised transform.
						bool bad = objectMatrix.Elements[0] == 0 || objectMatrix.Elements[3] == 0;
						foreach (float value in objectMatrix.Elements)
							if (double.IsNaN (value))
								bad = true;

						if (!bad)
						{
							graphics.MultiplyTransform (objectMatrix);
							DrawShape (graphics, obj, brush, linePen);
							if (brush != null)
								brush.Dispose();
						}
					} catch {
					}
					graphics.Restore (savedState);
				}

				graphics.Transform = savedTransform;
			}


			// The GDI+ result is copied into a factory bitmap so the target can draw it as a
			// texture. Both bitmaps go back to their owners afterwards.
			var copiedBitmap = factory.AllocBitmap (bitmap.Width, bitmap.Height);
			GDIInterop.CopyFromGDI (bitmap, copiedBitmap);
			target.DrawRectangle (new Rect (0, 0, target.PixelWidth, target.PixelHeight), new TextureBrush (copiedBitmap));
			factory.Free (copiedBitmap);

			gdiBitmapPool.Free (bitmap);
		}

		private static void DrawShape (gdi.Graphics graphics, DrawingObject obj, gdi.Brush brush, gdi.Pen pen)
		{
			if (obj is EllipseObject) {
				var ellipse = (EllipseObject)obj;
				// Every ellipse uses the same static BoundingRect, so its size and position come
				// only from the object matrix applied before this call.
				if (brush != null)
					graphics.FillEllipse (brush, (float)EllipseObject.BoundingRect.X, (float)EllipseObject.BoundingRect.Y, (float)EllipseObject.BoundingRect.Width, (float)EllipseObject.BoundingRect.Height);
				if (obj.HasLine.Current)
					graphics.DrawEllipse (pen, (float)EllipseObject.BoundingRect.X, (float)EllipseObject.BoundingRect.Y, (float)EllipseObject.BoundingRect.Width, (float)EllipseObject.BoundingRect.Height);
			} else if (obj is PathObject) {
				var path = (PathObject)obj;
				// A path with no segments becomes a vertical stroke one pen width long from its
				// start point. It has no fill, and nothing is drawn unless the object has a line.
				if (path.Segments.Count < 1) {
					//Make tapping on an area (without lines) cause a dot if it has no area
					//assuming the line width is normalized
					var gPath = new gdidraw.GraphicsPath ();
					gdi.PointF point = ToGDI (path.StartPoint);
					gPath.AddLine (point, new gdi.PointF (point.X, point.Y + pen.Width));
					if (obj.HasLine.Current)
						graphics.DrawPath (pen, gPath);
				} else {
					var gPath = new gdidraw.GraphicsPath ();
					Point lastPoint = path.StartPoint;
					for (int i = 0; i < path.Segments.Count; i++) {
						if (path.Segments[i] is LinePathSegment)
							gPath.AddLine (ToGDI (lastPoint), ToGDI (path.Segments[i].EndPoint));
						else if (path.Segments[i] is BezierPathSegment) {
							var segment = (BezierPathSegment)path.Segments[i];
							gPath.AddBezier (ToGDI (lastPoint), ToGDI (segment.Control1), ToGDI (segment.Control2), ToGDI (segment.EndPoint));
						}

						// A segment of any other type adds nothing, but the next segment still
						// starts from its end point.
						lastPoint = path.Segments[i].EndPoint;
					}

					if (brush != null)
						graphics.FillPath (brush, gPath);
					if (obj.HasLine.Current)
						graphics.DrawPath (pen, gPath);
				}
			} else if (obj is TextObject) {
				var textObject = (TextObject)obj;
				var fontFamily = MeasureString.GetFontFamilyOrDefault (textObject.FontFamily.Current);
				var style = MeasureString.GetValidStyle (fontFamily, gdi.FontStyle.Regular);
				// If the family has no usable regular style, the generic sans-serif family is used
				// instead.
				if (!style.HasValue) {
					fontFamily = gdi.FontFamily.GenericSansSerif;
					style = gdi.FontStyle.Regular;
				}

				var gpath = new gdidraw.GraphicsPath ();
				// An em size of 1 sets the text at one drawing unit from the origin, before the
				// object matrix scales and places it.
				gpath.AddString (textObject.Text, fontFamily, (int)style.Value, 1, new gdi.Point (0, 0), gdi.StringFormat.GenericTypographic);

				if (brush != null)
					graphics.FillPath (brush, gpath);
				if (obj.HasLine.Current)
					graphics.DrawPath (pen, gpath);
			}
		}
	}
}
