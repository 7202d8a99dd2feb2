namespace DraviDor.Controllers.EditorCtrl.DragDrop
{
	using DraviDor.Model;
	using Relational2;
	using System;

	/// <summary>
	/// A reference to the clip that is currently being dragged by mouse in the UI.
	/// Used when a mouse button is held down over a clip and being dragged.
	/// </summary>
	public class DraggedTitlesItem
	{
        private readonly MyTitlesTrack track;
		public readonly TimeSpan duration;
		private double pps;

		/// <summary>
		/// The duration comes from TitlesFunctions rather than a clip column, and it is read once
		/// here, so later changes to the clip do not resize the bar.
		/// </summary>
		public DraggedTitlesItem(int clipId, double mouseDragXOffset, MyTitlesTrack track, Object clipTuple, Project project)
		{
            this.track = track;
            this.MouseDragXOffset = mouseDragXOffset;
			this.clipId = clipId;
            this.StartTime = track.Clips.Where(x => x.id == clipId).Select("startTime").FirstCellOrDefault<TimeSpan>();
            this.type = track.Clips.Where(x => x.id == clipId).Select("type").FirstCellOrDefault<TitlesClipType>();
            this.duration = TitlesFunctions.DurationOf(clipId, track, project);
            this.ClipTuple = clipTuple;
        }

        public TimeSpan StartTime { get; private set; }
        public object ClipTuple { get; private set; }

		public readonly int clipId;
        public readonly double MouseDragXOffset;
        public readonly TitlesClipType type;

		public double DisplayPosition
		{
			// pps stays 0 until SetPps is called, so both values are 0 before then. Example: start
			// 2.5 s at 100 pps gives 250.
			get { return this.StartTime.TotalSeconds * this.pps; }
		}
		public double DisplayWidth
		{
			get { return this.duration.TotalSeconds * this.pps; }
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
