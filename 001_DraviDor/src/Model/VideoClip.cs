using System;

namespace DraviDor.Model
{
	/// <summary>
	/// One row of VideoTrack.Clips; the property names are the table's column names.
	/// </summary>
	public class VideoClip
	{
		public int id { get; private set; }
		public ProjectResource resource { get; private set; }
		public TimeSpan startTime { get; private set; }
		public TimeSpan sourceStart { get; private set; }
		public TimeSpan length { get; private set; }

		public VideoClip(int id, ProjectResource resource, TimeSpan startTime, TimeSpan sourceStart, TimeSpan length)
		{
			this.id = id;
			this.resource = resource;
			this.startTime = startTime;
			this.sourceStart = sourceStart;
			this.length = length;
		}
	}
}
