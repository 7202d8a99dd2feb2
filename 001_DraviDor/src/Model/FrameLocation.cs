/*
 * Pairs a clip with a frame index, which the constructor works out from a time offset through the
 * clip's GetFrameIndex.
 */
using System;

namespace DraviDor.Model
{
    public class FrameLocation
    {
        public FrameLocation() 
        {
        }

        public FrameLocation(Project project, Clip clip, TimeSpan offset)
        {
            this.clip = clip;
            this.frameIndex = clip.GetFrameIndex(offset);
        }

        public Clip clip;
        public int frameIndex;
    }
}
