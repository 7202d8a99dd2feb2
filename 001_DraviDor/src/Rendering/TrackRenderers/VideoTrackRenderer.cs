/*
 * Draws one frame of a video track. It finds the clip whose time span covers the frame's time and
 * fetches the matching source frame as a GDI bitmap. That bitmap is copied into a factory bitmap
 * and stretched over the whole target.
 */
using System;
using System.Linq;
using System.Drawing;

using Relational2;
using DraviDor.Model;
using Drawing2D;

namespace DraviDor.Rendering.TrackRenderers
{
    public class VideoTrackRenderer : IDisposable
    {
        IRenderFactory factory;
        Func<string, TimeSpan, Bitmap> getVideoFrame;
        public VideoTrackRenderer(IRenderFactory factory, Func<string, TimeSpan, Bitmap> getVideoFrame)
        {
            this.factory = factory;
            this.getVideoFrame = getVideoFrame;
        }

        public void Dispose()
        {
        }

        public void Render(IRenderTarget target, Project project, Clip clip, VideoTrack track, int frame)
        {
            var time = clip.DurationOfFrames(frame);
            // Keeps clips with start <= time < end, a half-open span: for a clip from 2s to 5s, a
            // time of 5s does not match.
            Relation timeMatches = VideoFunc.EndTimes(track).Join(track.Clips).Where(x =>
                {
                    // Fields are read through dynamic, so a misnamed column fails only at run
                    // time.
                    dynamic start = x.startTime;
                    dynamic end = x.endTime;
                    if (start <= time && time < end)
                        return true;
                    return false;
                });

            //only draw one clip, if need be combine multiple let the user do a video render with the others.
            if (timeMatches.Tuples.Any())
            {
                dynamic resourceClipTuple = timeMatches.Tuples.First();
                ProjectResource resource = resourceClipTuple.resource;
                // Maps timeline time to source time: a time of 3s with startTime 2s and
                // sourceStart 10s gives 11s. A negative result is clamped to zero.
                var relativeClipTime = time + resourceClipTuple.sourceStart - resourceClipTuple.startTime;
                if (relativeClipTime < TimeSpan.Zero)
                    relativeClipTime = TimeSpan.Zero;

                IBitmap videoFrameBitmap = null;
                // The GDI bitmap is disposed once its pixels are copied, while the factory bitmap
                // lives until Free after drawing.
                using (var video = (Bitmap)getVideoFrame(resource.AbsolutePath, relativeClipTime))
                {
                    videoFrameBitmap = factory.AllocBitmap(video.Width, video.Height);
                    GDIInterop.CopyFromGDI(video, videoFrameBitmap);
                }

                target.DrawRectangle(new System.Windows.Rect(0, 0, target.PixelWidth, target.PixelHeight), new Drawing2D.TextureBrush(videoFrameBitmap));

                factory.Free(videoFrameBitmap);
            }
        }
    }
}
