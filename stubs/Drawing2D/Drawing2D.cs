// Stand-in for the Drawing2D renderer library: the factory, render target, bitmap and brush types (only the members DraviDor calls).
using System;
using Rect = System.Windows.Rect;
using Color = System.Windows.Media.Color;

namespace Drawing2D
{
    /// <summary>
    /// Layout of the pixels handed to IBitmap.SetPixels: RGB24 is 3 bytes per pixel (B, G, R in
    /// memory), ARGB32 is 4 bytes per pixel (B, G, R, A in memory).
    /// </summary>
    public enum BufferPixelFormat
    {
        RGB24,
        ARGB32
    }

    /// <summary>
    /// A texture owned by a render factory; filled from memory or from a render target.
    /// </summary>
    public interface IBitmap
    {
        int Width { get; }
        int Height { get; }

        /// <summary>
        /// Loads Width x Height pixels from scan0, each row stride bytes apart.
        /// </summary>
        void SetPixels(IntPtr scan0, int stride, BufferPixelFormat format);
    }

    /// <summary>
    /// A surface that is drawn between Begin and End and read back with Copy.
    /// </summary>
    public interface IRenderTarget
    {
        int PixelWidth { get; }
        int PixelHeight { get; }

        void Begin();
        void End();

        /// <summary>
        /// Fills the whole target with the colour, replacing what is there. Callers with a WPF
        /// colour go through RenderTargetExtensions.Clear.
        /// </summary>
        void Clear(System.Drawing.Color color);

        /// <summary>
        /// Fills rect (in pixels) with the brush, blending over what is already there.
        /// </summary>
        void DrawRectangle(Rect rect, IBrush brush);

        /// <summary>
        /// Copies the target's pixels into a bitmap of the same size.
        /// </summary>
        void Copy(IBitmap destination);

        /// <summary>
        /// Writes the target's pixels as 32-bit BGRA rows of PixelWidth * 4 bytes.
        /// </summary>
        void Copy(IntPtr destination);
    }

    public static class RenderTargetExtensions
    {
        /// <summary>
        /// Clear with a WPF colour. Kept out of the interface, so render targets load where the
        /// WPF colour type is absent.
        /// </summary>
        public static void Clear(this IRenderTarget target, Color color)
        {
            target.Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }

    /// <summary>
    /// Hands out pooled render targets and bitmaps; everything allocated must be freed again.
    /// </summary>
    public interface IRenderFactory
    {
        IRenderTarget AllocRenderTarget(int width, int height);
        IBitmap AllocBitmap(int width, int height);
        void Free(IRenderTarget target);
        void Free(IBitmap bitmap);

        /// <summary>
        /// False while the device cannot draw.
        /// </summary>
        bool CanRender();
    }

    /// <summary>
    /// Common base of the brushes DrawRectangle accepts.
    /// </summary>
    public interface IBrush
    {
    }

    /// <summary>
    /// Draws a bitmap (or the SourceRect part of it) stretched over the filled rectangle.
    /// </summary>
    public class TextureBrush : IBrush
    {
        public TextureBrush(IBitmap bitmap)
        {
            Texture = bitmap;
            Alpha = 1.0;
        }

        public IBitmap Texture { get; private set; }

        /// <summary>
        /// Opacity from 0 (invisible) to 1 (opaque).
        /// </summary>
        public double Alpha { get; set; }

        /// <summary>
        /// Part of the bitmap in its own pixels; null means the whole bitmap.
        /// </summary>
        public Rect? SourceRect { get; set; }
    }

    /// <summary>
    /// A checkerboard of HorizontalTiles x VerticalTiles tiles over the filled rectangle; the top
    /// left tile is even.
    /// </summary>
    public class CheckerBrush : IBrush
    {
        public Color OddColor { get; set; }
        public Color EvenColor { get; set; }
        public int HorizontalTiles { get; set; }
        public int VerticalTiles { get; set; }
    }
}
