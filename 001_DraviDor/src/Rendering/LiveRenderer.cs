/*
 * Composes a live view: stored frames up to the current one are drawn as onion-skin layers, the
 * live feed is blended on top, and the result is copied into a GDI bitmap. Each layer is first
 * drawn into a scratch render target and then blended onto the accumulating target by Blit, which
 * goes through a temporary bitmap. Both render targets come from the shared render factory and are
 * freed on the normal path and in the catch block.
 */
using System;
using System.Linq;
using System.Drawing;
using DraviDor.Model;

namespace DraviDor.Rendering
{
    public partial class LiveRenderer : IDisposable
    {
        private Drawing2D.IRenderFactory renderFactory;
        private StoredRenderer storedRenderer;

        /// <summary>
        /// The renderer keeps its own StoredRenderer, built from the same factory and frame
        /// sources.
        /// </summary>
        public LiveRenderer(Drawing2D.IRenderFactory renderFactory, IFrameProvider frameProvider, Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.renderFactory = renderFactory;
            storedRenderer = new StoredRenderer(renderFactory, frameProvider, getVideoFrame);
        }

        public void Dispose()
        {
        }

        public void RenderLive(Bitmap target, Project project, Clip clip, int frame, int onionSkinLayers, LiveFeedData liveFeed)
        {
            Drawing2D.IRenderTarget renderTarget = null;
            Drawing2D.IRenderTarget tempRenderTarget = null;

            try
            {
                if (renderFactory.CanRender())
                {
                    renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    tempRenderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    // Clamps the layer count so no frame below 0 is requested. For frame 2 with 5
                    // layers the count becomes 3, and frames 0, 1 and 2 are drawn.
                    onionSkinLayers = Math.Min(onionSkinLayers, frame + 1);
                    bool first = true;
                    for (int f = frame - (onionSkinLayers - 1); f <= frame; f++)
                    {
                        storedRenderer.RenderStored(
                            tempRenderTarget,
                            project,
                            clip,
                            f, 
                            FrameQuality.Preview);
                        // The oldest layer is drawn opaque to cover the target, and each newer
                        // layer is blended over it at half opacity.
                        Blit(tempRenderTarget, renderTarget, first ? 1.0f : 0.5f);
                        first = false;
                    }

                    RenderLive(tempRenderTarget, liveFeed);
                    // With zero onion layers the loop drew nothing, so the feed is drawn fully
                    // opaque. Otherwise the feed uses its own Opacity.
                    Blit(tempRenderTarget, renderTarget, onionSkinLayers == 0 ? 1.0f : (float) liveFeed.Opacity);

                    GDIInterop.CopyToGDI(renderTarget, target);

                    renderFactory.Free(tempRenderTarget);
                    tempRenderTarget = null;
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
            catch
            {
                // Frees whichever targets are still held. The normal path nulls each one after
                // freeing it, so nothing is freed twice. The exception is not rethrown, and target
                // keeps its old pixels.
                if (tempRenderTarget != null)
                {
                    renderFactory.Free(tempRenderTarget);
                }
                if (renderTarget != null)
                {
                    renderFactory.Free(renderTarget);
                }
            }
        }

        /// <summary>
        /// Draws the whole of from over to at the given alpha by copying it into a scratch bitmap
        /// that serves as the brush texture. The bitmap is freed even if drawing throws.
        /// </summary>
        private void Blit(
            Drawing2D.IRenderTarget from, 
            Drawing2D.IRenderTarget to, 
            float alpha)
        {
            var bitmap = renderFactory.AllocBitmap(from.PixelWidth, from.PixelHeight);
            try
            {
                from.Copy(bitmap);

                to.Begin();
                to.DrawRectangle(
                    new System.Windows.Rect(0.0, 0.0, to.PixelWidth, to.PixelHeight),
                    new Drawing2D.TextureBrush(bitmap) { Alpha = alpha });
                to.End();
            }
            finally
            {
                renderFactory.Free(bitmap);
            }
        }
    }
}
