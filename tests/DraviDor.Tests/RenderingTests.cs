using System.Drawing;
using System.Drawing.Imaging;
using Drawing2D;
using Drawing2D.GDIRenderer;
using DraviDor.Rendering;
using Xunit;

namespace DraviDor.Tests
{
    public class RenderingTests
    {
        private static IBitmap Filled(IRenderFactory factory, Color color)
        {
            var bitmap = factory.AllocBitmap(8, 4);
            using (var source = new Bitmap(8, 4, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(source))
                    g.Clear(color);
                // The source is cleared to one colour before the copy, so every pixel of the frame
                // matches.
                GDIInterop.CopyFromGDI(source, bitmap);
            }
            return bitmap;
        }

        private static Bitmap Render(System.Action<IRenderTarget, IBitmap, IBitmap> transition)
        {
            var factory = new GDIRenderFactory(1 << 20, 1 << 20);
            var target = factory.AllocRenderTarget(8, 4);
            transition(target, Filled(factory, Color.Red), Filled(factory, Color.Blue));
            var result = new Bitmap(8, 4, PixelFormat.Format32bppArgb);
            GDIInterop.CopyToGDI(target, result);
            return result;
        }

        [Fact]
        public void CrossfadeBlendsTheSecondFrameByT()
        {
            // At t = 0.25 the pixel is three quarters red and one quarter blue: 255 × 0.75 ≈ 191
            // and 255 × 0.25 ≈ 64. The ±5 range allows for rounding.
            var pixel = Render((rt, a, b) => TransitionRenderers.RenderCrossfade(rt, a, b, 0.25)).GetPixel(3, 2);

            Assert.InRange(pixel.R, 186, 196);
            Assert.InRange(pixel.B, 59, 69);
        }

        [Fact]
        public void WipesRevealTheSecondFrameFromTheirEdge()
        {
            var leftToRight = Render((rt, a, b) => TransitionRenderers.RenderWipeLeftToRight(rt, a, b, 0.5));
            var rightToLeft = Render((rt, a, b) => TransitionRenderers.RenderWipeRightToLeft(rt, a, b, 0.5));

            // At 0.5 the 8-pixel width splits at x = 4. Pixel 1 is on the side the wipe starts
            // from and shows the second frame; pixel 6 still shows the first.
            Assert.Equal(Color.Blue.ToArgb(), leftToRight.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), leftToRight.GetPixel(6, 1).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), rightToLeft.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), rightToLeft.GetPixel(6, 1).ToArgb());
        }

        [Fact]
        public void LRUPoolReusesFreedItemsAndEvictsAboveItsBudget()
        {
            var created = 0;
            // An item's size is width × height against a budget of 100: 8×8 = 64 and 7×7 = 49.
            var pool = new LRUPool<BufferSizeKey, Bitmap>(100, key => { created++; return new Bitmap(key.Width, key.Height); }, key => key.Width * key.Height);
            var first = pool.Alloc(new BufferSizeKey(8, 8));
            pool.Free(first);
            // A freed item with the same key is handed back; no new one is created.
            Assert.Same(first, pool.Alloc(new BufferSizeKey(8, 8)));

            pool.Free(first);
            // With both freed, the pool holds 64 + 49 = 113, over 100. The least recently freed
            // 8×8 is evicted, so the next 8×8 alloc creates a third item.
            pool.Free(pool.Alloc(new BufferSizeKey(7, 7)));
            pool.Alloc(new BufferSizeKey(8, 8));
            Assert.Equal(3, created);
        }
    }
}
