/*
 * Holds one clip placed on an audio track: where it starts on the timeline, which span of its
 * source resource it plays, and its volume gain. New ids come from a static counter.
 */
using System;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class AudioClip
	{
		private static int nextId = 2;
		/// <summary>
		/// Returns 2 on the first call and one more on each later call.
		/// </summary>
		public static int AllocId()
		{
			return nextId++;
		}

		public AudioClip(int id)
		{
			Id = id;

			StartTime = new Value<TimeSpan>(TimeSpan.Zero);
			SourceStart = new Value<TimeSpan>(TimeSpan.Zero);
			SourceLength = new Value<TimeSpan>(TimeSpan.Zero);
			Volume = 1;
		}

		public int Id
		{
			get;
			private set;
		}

		public AudioProjectResource Source
		{
			get;
			set;
		}

		public Value<TimeSpan> StartTime
		{
			get;
			set;
		}

		public Value<TimeSpan> SourceStart
		{
			get;
			set;
		}

		public Value<TimeSpan> SourceLength
		{
			get;
			set;
		}

		public float Volume
		{
			get;
			set;
		}
	}
}
