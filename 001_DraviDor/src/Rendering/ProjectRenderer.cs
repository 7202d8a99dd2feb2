/*
 * Renders the project image at a time offset into a GDI bitmap. The project's frame composition
 * names either one clip frame, or two frames with a transition type and progress t. A single frame
 * is drawn into a render target and copied out. For a transition, each frame is drawn into its own
 * temporary target and captured into a bitmap, and the matching transition renderer combines the
 * two bitmaps. On the normal path every target and bitmap taken from the factory is freed before
 * returning.
 */
using System;
using Drawing2D;
using System.Drawing;
using DraviDor.Model;
using DraviDor.Rendering.TrackRenderers;

namespace DraviDor.Rendering
{
    public static class ProjectRenderer
    {
        public static void Render(Bitmap target, Project project, TimeSpan offset, IRenderFactory renderFactory, StoredRenderer frameRenderer, FrameQuality frameQuality)
        {
            var composition = project.GetFrameComposition(offset);
            // A null composition leaves target with its previous pixels.
            if (composition != null)
            {
                if (!composition.isInTransition)
                {
                    var renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderFrame(renderTarget, project, composition.frame1, frameRenderer, frameQuality);
                    GDIInterop.CopyToGDI(renderTarget, target);
                    renderFactory.Free(renderTarget);
                }
                else
                {
                    var tempRenderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderFrame(tempRenderTarget, project, composition.frame1, frameRenderer, frameQuality);
                    // Each frame is captured into a bitmap so its temporary target can be freed
                    // before the next frame is drawn. Only the two bitmaps stay alive until the
                    // transition is drawn.
                    var frame1Captured = renderFactory.AllocBitmap(target.Width, target.Height);
                    tempRenderTarget.Copy(frame1Captured);
                    renderFactory.Free(tempRenderTarget);

                    var tempRenderTarget2 = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderFrame(tempRenderTarget2, project, composition.frame2, frameRenderer, frameQuality);
                    var frame2Captured = renderFactory.AllocBitmap(target.Width, target.Height);
                    tempRenderTarget2.Copy(frame2Captured);
                    renderFactory.Free(tempRenderTarget2);

                    var renderTarget = renderFactory.AllocRenderTarget(target.Width, target.Height);
                    RenderTransition(renderTarget, frame1Captured, frame2Captured, composition.transition, composition.t);
                    renderFactory.Free(frame1Captured);
                    renderFactory.Free(frame2Captured);

                    GDIInterop.CopyToGDI(renderTarget, target);
                    renderFactory.Free(renderTarget);
                }

            }
        }

        private static void RenderTransition(
            IRenderTarget rt,
            IBitmap frame1,
            IBitmap frame2,
            TransitionType transition,
            double t
            )
        {
            // Any transition value other than these three draws nothing into rt, which is still
            // copied to the output afterwards.
            switch (transition)
            {
                case TransitionType.Crossfade:
                    TransitionRenderers.RenderCrossfade(rt, frame1, frame2, t);
                    return;
                case TransitionType.WipeLeftToRight:
                    TransitionRenderers.RenderWipeLeftToRight(rt, frame1, frame2, t);
                    return;
                case TransitionType.WipeRightToLeft:
                    TransitionRenderers.RenderWipeRightToLeft(rt, frame1, frame2, t);
                    return;
            }
        }

        private static void RenderFrame(IRenderTarget target, Project project, FrameLocation frameLocation, StoredRenderer frameRenderer, FrameQuality frameQuality)
        {
            // A null frame location is drawn as solid black rather than skipped, so one side of a
            // transition can still be black.
            if (frameLocation == null)
            {
                target.Begin();
                target.Clear(System.Windows.Media.Colors.Black);
                target.End();
                return;
            }

            frameRenderer.RenderStored(target, project, frameLocation.clip, frameLocation.frameIndex, frameQuality);
        }
    }
}
