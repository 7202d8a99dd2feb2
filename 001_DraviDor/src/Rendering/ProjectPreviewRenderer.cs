/*
 * Produces four 120x90 thumbnail bitmaps spread evenly across a project's length, asking the
 * render controller to draw each one at Thumb quality without a watermark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using DraviDor.Model;

namespace DraviDor.Rendering
{
    public class ProjectPreviewRenderer
    {
        private readonly RenderController renderController;

        public ProjectPreviewRenderer(RenderController renderController)
        {
            this.renderController = renderController;
        }

        public IEnumerable<Bitmap> RenderPreviewFrames(Project project)
        {
            int numFrames = 4;
            // Each offset is its index times a quarter of the length. For example, 8 s gives 0, 2,
            // 4 and 6 s, so the end itself is never sampled.
            TimeSpan frameInterval = TimeSpan.FromTicks(project.GetTotalDuration().Ticks / numFrames);
            // The query is lazy: each enumeration renders again and creates new bitmaps, which the
            // caller then owns.
            return Enumerable.Range(0, numFrames).Select(index =>
            {
                TimeSpan offset = TimeSpan.FromTicks(frameInterval.Ticks * index);
                Bitmap frame = new Bitmap(120, 90, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                renderController.RenderProjectFrame(
                    frame, 
                    project, 
                    offset, 
                    FrameQuality.Thumb,
                    false);
                return frame;
            });
        }
    }
}
