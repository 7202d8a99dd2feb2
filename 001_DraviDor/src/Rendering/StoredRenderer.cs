/*
 * Draws a clip's stored tracks for one frame, either into a caller's render target or into a GDI
 * bitmap through a temporary target. Each track is routed by its runtime type to one of four track
 * renderers created in the constructor. The drawing and titles renderers share a static pool of
 * GDI bitmaps. Other variants draw a single track over a checkerboard, or only the stop-motion
 * tracks. Every public draw method catches all exceptions and frees any temporary target it holds,
 * so a failure leaves the output partly drawn or unchanged instead of throwing.
 */
using System;
using System.Drawing;
using DraviDor.ReactiveModel;
using DraviDor.Model;
using System.Windows.Media;
using System.Windows;
using Drawing2D;
using System.Reactive.Linq;
using System.Windows.Media.Effects;
using System.Drawing.Imaging;
using DraviDor.Rendering.TrackRenderers;

namespace DraviDor.Rendering
{
    public class StoredRenderer : IDisposable
    {
        private IRenderFactory renderFactory;
        private StopMotionTrackRenderer smRenderer;
        private DrawingTrackRenderer dtRenderer;
        private TitlesTrackRenderer titlesRenderer;
        private VideoTrackRenderer videoRenderer;
        /// <summary>
        /// The pool is static, so one instance serves every StoredRenderer; the first constructor
        /// call creates it.
        /// </summary>
        private static LRUPool<BufferSizeKey, Bitmap> gdiBitmapPool;

        public StoredRenderer(IRenderFactory renderFactory, IFrameProvider frameProvider, Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.renderFactory = renderFactory;
            // Entries are 32-bit ARGB bitmaps of the key's size, costed at width x height x 4
            // bytes against a 10,485,760-byte capacity. A 640x480 bitmap costs 1,228,800.
            if (gdiBitmapPool == null)
                gdiBitmapPool = new LRUPool<BufferSizeKey, Bitmap>(
                10 * 1024 * 1024,
                key => new Bitmap(key.Width, key.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb),
                key => key.Width * key.Height * 4);

            smRenderer = new StopMotionTrackRenderer(renderFactory, frameProvider);
            dtRenderer = new DrawingTrackRenderer(renderFactory, gdiBitmapPool);
            titlesRenderer = new TitlesTrackRenderer(renderFactory, gdiBitmapPool);
            videoRenderer = new VideoTrackRenderer(renderFactory, getVideoFrame);
        }

        /// <summary>
        /// Disposes the four track renderers and leaves the shared static pool alone.
        /// </summary>
        public void Dispose()
        {
            smRenderer.Dispose();
            dtRenderer.Dispose();
            titlesRenderer.Dispose();
            videoRenderer.Dispose();
        }

        /// <summary>
        /// Wraps the render-target overload: allocates a target the size of the bitmap, draws into
        /// it, copies it into the bitmap and frees it. When CanRender is false, target is left
        /// unchanged. On an exception the temporary target is freed and nothing is rethrown.
        /// </summary>
        public void RenderStored(Bitmap target, Project project, Clip clip, int frame, FrameQuality frameQuality)
        {
            Drawing2D.IRenderTarget renderTarget = null;

            try
            {
                if (renderFactory.CanRender())
                {
                    renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderStored(renderTarget, project, clip, frame, frameQuality);
                    GDIInterop.CopyToGDI(renderTarget, target);
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
            catch
            {
                if (renderTarget != null)
                {
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
        }

        /// <summary>
        /// Draws into a caller-owned target; errors are swallowed and the target ended, so it may be
        /// left partly drawn.
        /// </summary>
        public void RenderStored(IRenderTarget renderTarget, Project project, Clip clip, int frame, FrameQuality frameQuality)
        {
            try
            {
                if (renderFactory.CanRender())
                {
                    // Begin must come before Clear and the track drawing. End is called on both
                    // the normal path and the error path.
                    renderTarget.Begin();
                    //Clear with the background color of the clip
                    renderTarget.Clear(clip.BackgroundColor.Current);

                    //Render the tracks with the topmost track first
                    for (int trackIndex = clip.Tracks.Count - 1; trackIndex >= 0; trackIndex--)
                    {
                        // Index 0 is drawn last, so it is drawn over every track with a higher
                        // index.
                        Track track = clip.Tracks[trackIndex];
                        RenderTrack(renderTarget, project, clip, track, frame, frameQuality);
                    }

                    renderTarget.End();
                }
            }
            catch
            {
                renderTarget.End();
            }
        }

        public void RenderTrackOverCheckers(Bitmap target, Project project, Clip clip, Track track, int frame, FrameQuality frameQuality)
        {
            Drawing2D.IRenderTarget renderTarget = null;

            try
            {
                if (renderFactory.CanRender())
                {
                    renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    renderTarget.Begin();

                    // Tiles are 8 px, so a 120x90 target gets 15 by 11 tiles, with the integer
                    // division dropping the remainder.
                    var checkerBrush = new Drawing2D.CheckerBrush()
                    {
                        OddColor = System.Windows.Media.Color.FromRgb(191, 191, 191),
                        EvenColor = System.Windows.Media.Color.FromRgb(255, 255, 255),
                        HorizontalTiles = renderTarget.PixelWidth / 8,
                        VerticalTiles = renderTarget.PixelHeight / 8
                    };

                    //Render the checkered background first
                    renderTarget.DrawRectangle(
                        new System.Windows.Rect(0.0, 0.0, renderTarget.PixelWidth, renderTarget.PixelHeight),
                        checkerBrush);

                    // Only this one track is drawn; the clip background and the other tracks are
                    // skipped.
                    RenderTrack(renderTarget, project, clip, track, frame, frameQuality);

                    renderTarget.End();

                    GDIInterop.CopyToGDI(renderTarget, target);
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
            catch
            {
                if (renderTarget != null)
                {
                    renderTarget.End();
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
        }

        public void RenderStopMotionWithoutAlpha(Bitmap target, Project project, Clip clip, int frame, FrameQuality frameQuality)
        {
            Drawing2D.IRenderTarget renderTarget = null;

            try
            {
                // Returns before allocating anything when rendering is not possible, leaving
                // target unchanged.
                if (!renderFactory.CanRender())
                    return;

                renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);

                if (renderFactory.CanRender())
                {
                    renderTarget.Begin();
                    //Clear with the background color of the clip
                    renderTarget.Clear(clip.BackgroundColor.Current);

                    //Render the tracks with the topmost track first
                    for (int trackIndex = clip.Tracks.Count - 1; trackIndex >= 0; trackIndex--)
                    {
                        Track track = clip.Tracks[trackIndex];
                        // Other track types are skipped. Stop-motion tracks get true as the last
                        // argument, where RenderTrack passes false.
                        if (track is StopMotionTrack)
                        {
                            smRenderer.Render(renderTarget, project, (StopMotionTrack)track, frame, frameQuality, true);
                        }
                    }

                    renderTarget.End();
                }

                GDIInterop.CopyToGDI(renderTarget, target);
                renderFactory.Free(renderTarget);
                renderTarget = null;
            }
            catch
            {
                if (renderTarget != null)
                {
                    renderTarget.End();
                    renderFactory.Free(renderTarget);
                    renderTarget = null;
                }
            }
        }

        /// <summary>
        /// Dispatches on the track's runtime type, and a track of any other type draws nothing.
        /// Only the titles and video renderers also receive the clip.
        /// </summary>
        private void RenderTrack(Drawing2D.IRenderTarget target, Project project, Clip clip, Track track, int frame, FrameQuality frameQuality)
        {
            if (track is StopMotionTrack)
            {
                smRenderer.Render(target, 
                    project, 
                    (StopMotionTrack) track, 
                    frame, 
                    frameQuality,
                    false);
            }
            else if (track is DrawingTrack)
            {
                dtRenderer.Render(
                    target,
                    project,
                    (DrawingTrack)track,
                    frame);
            }
            else if (track is MyTitlesTrack)
            {
                titlesRenderer.Render(
                    target,
                    project,
                    clip,
                    (MyTitlesTrack)track,
                    frame);
            }
            else if (track is VideoTrack)
            {
                videoRenderer.Render(
                    target,
                    project,
                    clip,
                    (VideoTrack)track,
                    frame
                    );
            }
        }

        /// <summary>
        /// Builds a flip about the centre of a unit square. With flipHorizontal, x maps to 1 - x,
        /// so 0.2 becomes 0.8. With both flags false the matrix is the identity.
        /// </summary>
        public static System.Windows.Media.Matrix MirrorMatrix(bool flipHorizontal, bool flipVertical)
        {
            System.Windows.Media.Matrix matrix = new System.Windows.Media.Matrix();
            matrix.ScaleAt(
                flipHorizontal ? -1 : 1,
                flipVertical ? -1 : 1,
                0.5,
                0.5);
            return matrix;
        }
    }
}
