using System;

namespace DraviDor.Model
{
	/// <summary>
	/// Base class for tracks on the Timeline
	/// </summary>
	public abstract class Track
	{
		/// <summary>
		/// Set once in the constructor; callers take it from AllocId so each track gets a distinct
		/// value.
		/// </summary>
		public int Id { get; private set; }

		/// <summary>
		/// Allocates a new track ID.
		/// This is equivalent to reading+incrementing a counter, but makes
		/// the intent clearer, and allows for future modification of the
		/// id generation strategy.
		/// </summary>
		public static int AllocId()
		{
			return nextId++;
		}

		public Track(int id)
		{
			Id = id;
		}

		/// <summary>
		/// Shared by every track type and never reset, so IDs keep rising for the life of the
		/// process.
		/// </summary>
		static int nextId = 2;

		/// <summary>
		/// Calculates the minimum duration of this track, assuming no time-stretching.
		/// </summary>
		public abstract TimeSpan GetMinimumDuration(double fps, double frameMultiplier);
	}

}
