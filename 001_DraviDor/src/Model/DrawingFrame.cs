/*
 * Names one frame of a drawing track by the track and an index, with value equality so two
 * instances for the same slot compare equal and hash alike, for example as dictionary keys.
 */
using System;

namespace DraviDor.Model
{
    public class DrawingFrame
    {
        public DrawingTrack Track { get; private set; }
        public int Index { get; private set; }

        public DrawingFrame(DrawingTrack track, int index)
        {
            this.Track = track;
            this.Index = index;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DrawingFrame))
                return false;
            var frame = (DrawingFrame)obj;
            return Track == frame.Track && Index == frame.Index;
        }

        public override int GetHashCode()
        {
            // XORs both hashes, which stays consistent with Equals.
            return Track.GetHashCode() ^ Index.GetHashCode();
        }
    }
}
