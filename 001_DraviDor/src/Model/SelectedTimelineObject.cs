namespace DraviDor.Model
{
	/// <summary>
	/// A selected item on a track: a frame, a drawing frame, an audio clip or a table row. Equal
	/// when both the track and the item are equal, so a new instance can deselect an existing one.
	/// </summary>
	public class SelectedTimelineObject
	{
		public Track Track { get; private set; }
		public object Object { get; private set; }

		public SelectedTimelineObject(Track track, object obj)
		{
			Track = track;
			Object = obj;
		}

		public override bool Equals(object obj)
		{
			var other = obj as SelectedTimelineObject;
			return other != null && Equals(Track, other.Track) && Equals(Object, other.Object);
		}

		public override int GetHashCode()
		{
			return ((Track == null ? 0 : Track.GetHashCode()) * 397) ^ (Object == null ? 0 : Object.GetHashCode());
		}
	}
}
