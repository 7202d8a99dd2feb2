/*
 * Derives relations from a track's clip table: clip names from resource paths, each clip's end
 * time as start plus length, and the track duration as the latest end time.
 */
using System;
using System.Linq;
using Relational2;

namespace DraviDor.Model
{
	public static class VideoFunc
	{
		public static Relation ClipNames(Relation clips)
		{
			return clips.Calculate<string>("name", x => System.IO.Path.GetFileName(x.resource.AbsolutePath));
		}
		
		public static Relation EndTimes(VideoTrack track)
		{
			return track.Clips.Calculate<dynamic>("endTime", x => x.startTime + x.length)
				.Select("id", "endTime");
		}
		
		public static Relation TrackDuration(VideoTrack track)
		{
			// A running maximum from zero: clips ending at 2s and 5s give 5s.
			return EndTimes(track).Aggregate<System.TimeSpan>("duration", System.TimeSpan.Zero, (TimeSpan acc, dynamic item) => acc > item.endTime ? acc : item.endTime);
		}
	}
}
