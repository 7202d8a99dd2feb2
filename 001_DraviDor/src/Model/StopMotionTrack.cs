using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace DraviDor.Model
{
	/// <summary>
	/// The track of captured frames. idToIndex maps each frame's FrameId to its index in Frames and is
	/// kept in step with every change to Frames.
	/// </summary>
	public class StopMotionTrack : Track
	{
		public ObservableCollection<Frame> Frames { get; private set; }
		public Dictionary<int, int> idToIndex { get; private set; }

		public StopMotionTrack(int id) : base(id)
		{
			Frames = new ObservableCollection<Frame>();
			idToIndex = new Dictionary<int, int>();
			Frames.CollectionChanged += (s, e) => RebuildIndex();
		}

		private void RebuildIndex()
		{
			idToIndex.Clear();
			for (int i = 0; i < Frames.Count; i++)
				idToIndex[Frames[i].FrameId] = i;
		}

		public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
		{
			// Frames over fps gives seconds, as for drawing tracks.
			return TimeSpan.FromSeconds((Frames.Count / fps) * frameMultiplier);
		}
	}
}
