namespace DraviDor.Controllers.EditorCtrl.DragDrop
{
	using DraviDor.Model;
	using Relational2;
	using System;
	using System.Linq;

	/// <summary>
	/// A reference to the clip that is currently being dragged by mouse in the UI.
	/// Used when a mouse button is held down over a clip and being dragged.
	/// </summary>
	public class DraggedVideoItem
	{
        private readonly VideoTrack track;
        public readonly int clipId;
        public readonly dynamic tuple;
        public readonly double MouseDragXOffset;
        public TimeSpan StartTime { get; private set; }

		private double pps;
		private TimeSpan duration;

        /// <summary>
        /// Both values are 0 until SetPps is called. Example: a length of 4 s at 50 pps gives a
        /// width of 200.
        /// </summary>
        public double DisplayPosition
		{
			get { return this.StartTime.TotalSeconds * this.pps; }
		}
		public double DisplayWidth
		{
			get { return this.duration.TotalSeconds * this.pps; }
		}

		public DraggedVideoItem(int clipId, double mouseDragXOffset, VideoTrack track)
		{
			// First() requires a clip with this id on the track; the other reads run only after
			// this succeeds.
			this.tuple = track.Clips.Where(x => x.id == clipId).Tuples.First();
			this.track = track;
            this.MouseDragXOffset = mouseDragXOffset;
			this.clipId = clipId;
            this.StartTime = track.Clips.Where(x => x.id == clipId).Select("startTime").FirstCellOrDefault<TimeSpan>();
            // The width comes from the clip's own "length" column, read once, so the bar keeps
            // this size for the whole drag.
            this.duration = track.Clips.Where(x => x.id == clipId).Select("length").FirstCellOrDefault<TimeSpan>();
        }

        public void SetPps(double pps)
        {
            this.pps = pps;
        }

        public void SetStartTime(TimeSpan startTime)
        {
            this.StartTime = startTime;
        }
    }
}
