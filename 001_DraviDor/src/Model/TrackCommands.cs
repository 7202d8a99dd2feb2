/*
 * Extension methods on CommandBuffer that add or remove tracks in a clip as undoable steps. Each
 * method builds its track before calling Apply, wraps a do action and its matching undo action in
 * a DelegateCommand, and returns the buffer so calls can be chained. The lambdas capture the track
 * object itself, so undo and any re-run act on that same instance.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace DraviDor.Model
{
	public static class TrackCommands
	{
		public static CommandBuffer DeleteTrack(this CommandBuffer commandBuffer, Clip clip, Track track, ApplicationModel appModel)
		{
			// The position is read before the command runs so that undo can put the track back
			// where it was.
			var index = clip.Tracks.IndexOf(track);
			commandBuffer.Apply(new DelegateCommand(
				() => clip.Tracks.Remove(track),
				() => clip.Tracks.Insert(index, track)));
			return commandBuffer;
		}

		static int InitialDrawingTrackLength(Clip clip)
		{
			// This needs at least one StopMotionTrack, because Enumerable.Max throws on an empty
			// sequence. For example, if the longest stop-motion track has 120 frames and the
			// default is smaller, the result is 120.
			return Math.Max(clip.Tracks.OfType<StopMotionTrack>().Select(x => x.Frames.Count).Max(), ApplicationDefaults.DefaultDrawingTrackLength);
		}

		public static CommandBuffer AddDrawingTrack(this CommandBuffer commandBuffer, Clip clip)
		{
			// for insertion/removal use
			var track = new DrawingTrack(Track.AllocId());

			track.Length.Current = InitialDrawingTrackLength(clip);

			commandBuffer.Apply(new DelegateCommand(
				() => clip.Tracks.Insert(0, track),	// Do
				() => clip.Tracks.Remove(track)));			// Undo
			return commandBuffer;
		}

		public static CommandBuffer AddAudioTrack(this CommandBuffer commandBuffer, Clip clip)
		{
			// for insertion/removal use
			var track = new AudioTrack(Track.AllocId());
			// Audio tracks are appended at the end, while drawing and title tracks are inserted at
			// index 0.
			commandBuffer.Apply(new DelegateCommand(
				() => clip.Tracks.Add(track),	// Do
				() => clip.Tracks.Remove(track)));			// Undo
			return commandBuffer;
		}

		public static CommandBuffer AddTitlesTrack(this CommandBuffer commandBuffer, Clip clip, Project project)
		{
			// for insertion/removal use
			var track = new MyTitlesTrack(Track.AllocId(), project);
			commandBuffer.Apply(new DelegateCommand(
				() => clip.Tracks.Insert(0, track), // Do
				() => clip.Tracks.Remove(track)));      // Undo
			return commandBuffer;
		}
		public static CommandBuffer AddVideoTrack(this CommandBuffer commandBuffer, Project project, Clip clip, string filename, ApplicationModel appModel)
		{
			// The import and the duration lookup run right away, outside the undoable command.
			var resource = project.ImportVideoClip(filename);
			var track = new VideoTrack(Track.AllocId());
			var videoClipID = VideoTrack.AllocID();
			// Calculate duration of new video clip and add it to this track
			TimeSpan duration = appModel.MediaRendering.VideoCache.GetDuration(resource.AbsolutePath);
			track.Clips.Insert(new VideoClip(videoClipID, resource, TimeSpan.Zero, TimeSpan.Zero, duration));

			commandBuffer.Apply(new DelegateCommand(
				() => clip.InsertTrackAboveAudio(track),
				() => clip.Tracks.Remove(track)));
			return commandBuffer;
		}

		public static CommandBuffer AddBgImageTrack(this CommandBuffer commandBuffer, Clip clip, DrawingObject imageObject)
		{
			// for insertion/removal use
			var track = new DrawingTrack(Track.AllocId());

			track.Length.Current = InitialDrawingTrackLength(clip);
			track.Objects.Add(imageObject);

			commandBuffer.Apply(new DelegateCommand(
				() => clip.InsertTrackAboveAudio(track),	// Do
				() => clip.Tracks.Remove(track)));			// Undo
			return commandBuffer;
		}
	}
}
