/*
 * Extension methods that apply undoable clip edits to a command buffer and return that buffer so
 * calls chain.
 */
using System.Reactive.Linq;
using System.Collections.Generic;

namespace DraviDor.Model
{
	public static class AudioCommands
	{
		public static CommandBuffer AddAudioClip(this CommandBuffer commandBuffer, AudioTrack track, AudioClip clip)
		{
			// Redo inserts through the track, which can push later clips forward; undo only
			// removes the clip.
			commandBuffer.Apply(new DelegateCommand(() =>
			{
				track.InsertAudioClip(clip);
			}, () =>
			{
				track.AudioClips.Remove(clip);
			}));
			return commandBuffer;
		}

		public static CommandBuffer RemoveAudioClip(this CommandBuffer commandBuffer, AudioTrack track, AudioClip clip)
		{
			commandBuffer.Apply(new RemoveAudioClipCommand(track, clip));
			return commandBuffer;
		}
	}
}
