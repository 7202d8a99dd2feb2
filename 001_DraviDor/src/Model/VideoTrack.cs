/*
 * Defines a video track whose clips live in a table with id, resource, start time, source start
 * and length columns; track ids come from a static counter that starts at 1.
 */
using System;
using Relational2;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class VideoTrack : Track
	{
		public readonly Table Clips;
		
		static int nextID = 1;
		public static int AllocID()
		{
			return nextID++;
		}
		
		public VideoTrack(int id) : base(id)
		{
			this.Clips = new Table(
				new TableDesc()
				.AddColumn<int>("id")
				.AddColumn<ProjectResource>("resource")
				.AddColumn<TimeSpan>("startTime")
				.AddColumn<TimeSpan>("sourceStart")
				.AddColumn<TimeSpan>("length"));
		}
		
		public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
		{
			return TimeSpan.Zero;
		}
	}
}
