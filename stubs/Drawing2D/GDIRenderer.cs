// Stand-in for the Drawing2D renderer library: GDI backend drawing with System.Drawing (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Drawing2D.GDIRenderer
{
    /// <summary>
    /// Software backend: render targets and bitmaps are 32-bit ARGB GDI+ bitmaps, kept in two
    /// pools whose idle contents are limited to the given byte budgets.
    /// </summary>
    public class GDIRenderFactory : IRenderFactory
    {
        private readonly GDISurfacePool targetPool;
        private readonly GDISurfacePool bitmapPool;

        public GDIRenderFactory(long rtPoolCapacity, long bitmapPoolCapacity)
        {
            targetPool = new GDISurfacePool(rtPoolCapacity);
            bitmapPool = new GDISurfacePool(bitmapPoolCapacity);
        }

        /// <summary>
        /// The target comes back cleared to transparent, even when it is reused.
        /// </summary>
        public IRenderTarget AllocRenderTarget(int width, int height)
        {
            var target = (GDIRenderTarget)targetPool.Alloc(width, height, () => new GDIRenderTarget(width, height));
            target.Clear(System.Drawing.Color.Transparent);
            return target;
        }

        /// <summary>
        /// A reused bitmap still holds its earlier pixels; callers fill it before drawing it.
        /// </summary>
        public IBitmap AllocBitmap(int width, int height)
        {
            return (GDIBitmap)bitmapPool.Alloc(width, height, () => new GDIBitmap(width, height));
        }

        public void Free(IRenderTarget target)
        {
            var gdiTarget = target as GDIRenderTarget;
            if (gdiTarget == null)
                throw new ArgumentException("The render target does not come from a GDI factory.", "target");

            gdiTarget.End();
            targetPool.Free(gdiTarget);
        }

        public void Free(IBitmap bitmap)
        {
            var gdiBitmap = bitmap as GDIBitmap;
            if (gdiBitmap == null)
                throw new ArgumentException("The bitmap does not come from a GDI factory.", "bitmap");

            bitmapPool.Free(gdiBitmap);
        }

        /// <summary>
        /// A software device is never lost.
        /// </summary>
        public bool CanRender()
        {
            return true;
        }
    }

    /// <summary>
    /// A 32-bit ARGB GDI+ bitmap with the row copies both surface kinds share.
    /// </summary>
    internal abstract class GDISurface : IDisposable
    {
        protected GDISurface(int width, int height)
        {
            Image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        }

        public Bitmap Image { get; private set; }

        public int Width
        {
            get { return Image.Width; }
        }

        public int Height
        {
            get { return Image.Height; }
        }

        public long ByteCount
        {
            get { return (long)Width * Height * 4; }
        }

        /// <summary>
        /// Writes every row as BGRA into destination, rows destinationStride bytes apart.
        /// </summary>
        protected void ReadRows(IntPtr destination, int destinationStride)
        {
            var data = Image.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[Width * 4];
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(Offset(data.Scan0, (long)y * data.Stride), row, 0, row.Length);
                    Marshal.Copy(row, 0, Offset(destination, (long)y * destinationStride), row.Length);
                }
            }
            finally
            {
                Image.UnlockBits(data);
            }
        }

        /// <summary>
        /// Replaces every pixel from source rows sourceStride bytes apart; RGB24 rows become
        /// opaque.
        /// </summary>
        protected void WriteRows(IntPtr source, int sourceStride, BufferPixelFormat format)
        {
            var data = Image.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                var row = new byte[Width * 4];
                var rgb = format == BufferPixelFormat.RGB24 ? new byte[Width * 3] : null;
                for (int y = 0; y < Height; y++)
                {
                    var sourceRow = Offset(source, (long)y * sourceStride);
                    if (rgb == null)
                    {
                        Marshal.Copy(sourceRow, row, 0, row.Length);
                    }
                    else
                    {
                        Marshal.Copy(sourceRow, rgb, 0, rgb.Length);
                        for (int x = 0; x < Width; x++)
                        {
                            row[x * 4] = rgb[x * 3];
                            row[x * 4 + 1] = rgb[x * 3 + 1];
                            row[x * 4 + 2] = rgb[x * 3 + 2];
                            row[x * 4 + 3] = 255;
                        }
                    }
                    Marshal.Copy(row, 0, Offset(data.Scan0, (long)y * data.Stride), row.Length);
                }
            }
            finally
            {
                Image.UnlockBits(data);
            }
        }

        private static IntPtr Offset(IntPtr pointer, long bytes)
        {
            return new IntPtr(pointer.ToInt64() + bytes);
        }

        public virtual void Dispose()
        {
            Image.Dispose();
        }
    }

    internal sealed class GDIBitmap : GDISurface, IBitmap
    {
        public GDIBitmap(int width, int height)
            : base(width, height)
        {
        }

        public void SetPixels(IntPtr scan0, int stride, BufferPixelFormat format)
        {
            WriteRows(scan0, stride, format);
        }
    }

    internal sealed class GDIRenderTarget : GDISurface, IRenderTarget
    {
        private Graphics graphics;

        public GDIRenderTarget(int width, int height)
            : base(width, height)
        {
        }

        public int PixelWidth
        {
            get { return Width; }
        }

        public int PixelHeight
        {
            get { return Height; }
        }

        /// <summary>
        /// Opens the drawing batch; a second Begin keeps the open one.
        /// </summary>
        public void Begin()
        {
            if (graphics == null)
                graphics = Graphics.FromImage(Image);
        }

        /// <summary>
        /// Closes the batch; without an open batch it does nothing.
        /// </summary>
        public void End()
        {
            if (graphics != null)
            {
                graphics.Dispose();
                graphics = null;
            }
        }

        public void Clear(System.Drawing.Color color)
        {
            Draw(g => g.Clear(color));
        }

        public void DrawRectangle(System.Windows.Rect rect, IBrush brush)
        {
            // The checker case sits in its own method, so drawing textures never loads the
            // checker brush's colour type.
            var texture = brush as TextureBrush;
            if (texture != null)
                DrawTexture(rect, texture);
            else
                DrawChecker(rect, brush);
        }

        public void Copy(IBitmap destination)
        {
            var bitmap = destination as GDIBitmap;
            if (bitmap == null)
                throw new ArgumentException("The bitmap does not come from a GDI factory.", "destination");
            if (bitmap.Width != Width || bitmap.Height != Height)
                throw new ArgumentException("The bitmap's size differs from the render target's.", "destination");

            Flush();
            var data = Image.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                bitmap.SetPixels(data.Scan0, data.Stride, BufferPixelFormat.ARGB32);
            }
            finally
            {
                Image.UnlockBits(data);
            }
        }

        public void Copy(IntPtr destination)
        {
            Flush();
            ReadRows(destination, Width * 4);
        }

        public override void Dispose()
        {
            End();
            base.Dispose();
        }

        private void Flush()
        {
            if (graphics != null)
                graphics.Flush(FlushIntention.Sync);
        }

        /// <summary>
        /// Draws with the open batch, or with a short-lived Graphics outside Begin and End.
        /// </summary>
        private void Draw(Action<Graphics> draw)
        {
            if (graphics != null)
            {
                draw(graphics);
                return;
            }

            using (var g = Graphics.FromImage(Image))
            {
                draw(g);
            }
        }

        /// <summary>
        /// Stretches the brush's bitmap (or its SourceRect) over rect and blends it source-over
        /// at the brush's Alpha.
        /// </summary>
        private void DrawTexture(System.Windows.Rect rect, TextureBrush brush)
        {
            var bitmap = brush.Texture as GDIBitmap;
            if (bitmap == null)
                throw new ArgumentException("The brush's bitmap does not come from a GDI factory.", "brush");

            var source = brush.SourceRect ?? new System.Windows.Rect(0, 0, bitmap.Width, bitmap.Height);
            var alpha = Math.Max(0.0, Math.Min(1.0, brush.Alpha));
            if (alpha <= 0.0 || rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0 || source.IsEmpty || source.Width <= 0 || source.Height <= 0)
                return;

            // Whole pixel edges, so neighbouring strips (wipes) meet without a seam.
            int left = (int)Math.Round(rect.Left);
            int top = (int)Math.Round(rect.Top);
            var destination = new Rectangle(left, top, (int)Math.Round(rect.Right) - left, (int)Math.Round(rect.Bottom) - top);
            if (destination.Width <= 0 || destination.Height <= 0)
                return;

            // A one-to-one copy stays pixel exact; anything else is filtered.
            bool unscaled = Math.Abs(destination.Width - source.Width) < 0.5 && Math.Abs(destination.Height - source.Height) < 0.5;

            using (var attributes = new ImageAttributes())
            {
                // Mirrored edges keep a stretched opaque image from fading at its border. Only
                // one of the two attributes is set, as some GDI+ builds misapply them together.
                if (alpha < 1.0)
                    attributes.SetColorMatrix(new ColorMatrix { Matrix33 = (float)alpha });
                else
                    attributes.SetWrapMode(WrapMode.TileFlipXY);

                Draw(g =>
                {
                    // The clip keeps a tiling wrap mode from painting outside the rectangle.
                    var state = g.Save();
                    g.SetClip(destination, CombineMode.Intersect);
                    g.CompositingMode = CompositingMode.SourceOver;
                    g.CompositingQuality = CompositingQuality.HighQuality;
                    g.InterpolationMode = unscaled ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBilinear;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(bitmap.Image, destination, (float)source.X, (float)source.Y, (float)source.Width, (float)source.Height, GraphicsUnit.Pixel, attributes);
                    g.Restore(state);
                });
            }
        }

        /// <summary>
        /// Fills rect with HorizontalTiles x VerticalTiles tiles on whole pixel edges; the top left
        /// tile takes EvenColor.
        /// </summary>
        private void DrawChecker(System.Windows.Rect rect, IBrush brush)
        {
            var checker = brush as CheckerBrush;
            if (checker == null)
                throw new ArgumentException("The brush is not supported by the GDI backend.", "brush");
            if (rect.IsEmpty || rect.Width <= 0 || rect.Height <= 0)
                return;

            int columns = Math.Max(1, checker.HorizontalTiles);
            int rows = Math.Max(1, checker.VerticalTiles);
            var odd = checker.OddColor;
            var even = checker.EvenColor;

            using (var oddBrush = new SolidBrush(System.Drawing.Color.FromArgb(odd.A, odd.R, odd.G, odd.B)))
            using (var evenBrush = new SolidBrush(System.Drawing.Color.FromArgb(even.A, even.R, even.G, even.B)))
            {
                Draw(g =>
                {
                    g.CompositingMode = CompositingMode.SourceOver;
                    g.PixelOffsetMode = PixelOffsetMode.None;
                    for (int y = 0; y < rows; y++)
                    {
                        int top = (int)Math.Round(rect.Top + rect.Height * y / rows);
                        int bottom = (int)Math.Round(rect.Top + rect.Height * (y + 1) / rows);
                        for (int x = 0; x < columns; x++)
                        {
                            int left = (int)Math.Round(rect.Left + rect.Width * x / columns);
                            int right = (int)Math.Round(rect.Left + rect.Width * (x + 1) / columns);
                            g.FillRectangle((x + y) % 2 == 0 ? evenBrush : oddBrush, left, top, right - left, bottom - top);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// Idle surfaces kept for reuse by size, least recently freed first; above the byte budget the
    /// oldest idle ones are disposed. Safe to use from several threads.
    /// </summary>
    internal sealed class GDISurfacePool
    {
        private readonly long capacity;
        private readonly LinkedList<GDISurface> idle = new LinkedList<GDISurface>();
        private readonly object sync = new object();
        private long idleBytes;

        public GDISurfacePool(long capacity)
        {
            this.capacity = capacity;
        }

        public GDISurface Alloc(int width, int height, Func<GDISurface> create)
        {
            lock (sync)
            {
                for (var node = idle.Last; node != null; node = node.Previous)
                {
                    if (node.Value.Width == width && node.Value.Height == height)
                    {
                        idle.Remove(node);
                        idleBytes -= node.Value.ByteCount;
                        return node.Value;
                    }
                }
            }

            return create();
        }

        /// <summary>
        /// A surface freed twice is kept only once.
        /// </summary>
        public void Free(GDISurface surface)
        {
            var evicted = new List<GDISurface>();
            lock (sync)
            {
                if (idle.Contains(surface))
                    return;

                idle.AddLast(surface);
                idleBytes += surface.ByteCount;
                while (idleBytes > capacity && idle.First != null)
                {
                    var oldest = idle.First.Value;
                    idle.RemoveFirst();
                    idleBytes -= oldest.ByteCount;
                    evicted.Add(oldest);
                }
            }

            foreach (var item in evicted)
                item.Dispose();
        }
    }
}
