/*
 * Shared audio limit: the shortest clip length, one twelfth of a second.
 */
using System;

namespace DraviDor.Model
{
	public static class AudioSettings
	{
		public static readonly TimeSpan MinClipLength = TimeSpan.FromSeconds(1.0 / 12);
	}
}
