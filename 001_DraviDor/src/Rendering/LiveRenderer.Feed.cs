using DraviDor.Rendering.TrackRenderers;

namespace DraviDor.Rendering
{
    public partial class LiveRenderer
    {
        /// <summary>
        /// Replaces the target's contents with the camera frame, laid out, flipped and chroma
        /// keyed as stop-motion frames are, so the feed lines up with the onion skin under it.
        /// Without an image the target is left transparent, so blitting it adds nothing.
        /// </summary>
        private void RenderLive(Drawing2D.IRenderTarget target, LiveFeedData liveFeed)
        {
            target.Begin();
            // The target still holds the last stored frame, which must not show through keyed
            // areas of the feed a second time.
            target.Clear(System.Drawing.Color.Transparent);

            if (liveFeed != null && liveFeed.Image != null)
            {
                StopMotionTrackRenderer.DrawImage(
                    renderFactory,
                    target,
                    liveFeed.Image,
                    liveFeed.Transform,
                    liveFeed.ChromaKeySettings,
                    null);
            }

            target.End();
        }
    }
}
