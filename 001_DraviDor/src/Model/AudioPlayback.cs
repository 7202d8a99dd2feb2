/*
 * Turns the audio tracks of one clip, or of every clip in a project, into MixClip entries. These
 * go to MixPlayback for live play, or to PlaybackMixing to build a mixed stream that is converted
 * to 16-bit samples. GetClipAudio builds every entry: it skips audio whose file is missing or
 * unreadable and offsets each clip by the start time it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AudioLib;
using NAudio.Wave;

namespace DraviDor.Model
{
	public static class AudioPlayback
	{
		public static IDisposable PlayClipAudio(Clip clip, TimeSpan startTime, Project project)
		{
			// With no audio clips on any track, nothing is played and
			// DelegateDisposable.NullDisposable is returned.
			if (clip.Tracks.OfType<AudioTrack>().Select(x => x.AudioClips.Count).Sum() > 0)
			{
				// ToList runs the lazy iterator now, so every stream is opened before Play is
				// called; clips are placed from zero and startTime is passed on separately.
				IEnumerable<MixClip> mixClips = GetClipAudio(clip, TimeSpan.Zero, project).ToList();
				return MixPlayback.Play(mixClips, startTime);
			}
			else
			{
				return DelegateDisposable.NullDisposable;
			}
		}

		public static IDisposable PlayProjectAudio(Project project, TimeSpan startTime)
		{
			IEnumerable<MixClip> mixClips = GetProjectClips(project);
			return MixPlayback.Play(mixClips, startTime);
		}

		public static Tuple<Stream, IDisposable> GetClipAudioStream16(Project project, Clip clip)
		{
			Tuple<WaveMixerStream32, IDisposable> mixer = PlaybackMixing.ConstructMixer(GetClipAudio(clip, TimeSpan.Zero, project));
			var wave16Stream = new Wave32To16Stream(mixer.Item1);
			// The caller owns both items: it reads from the 16-bit stream, and disposing the
			// second item releases the mixer's resources and then the converter.
			return Tuple.Create((Stream)wave16Stream, (IDisposable)new DelegateDisposable(() =>
			{
				mixer.Item2.Dispose();
				wave16Stream.Dispose();
			}));
		}

		public static Tuple<Stream, IDisposable> GetProjectAudioStream16(Project project)
		{
			Tuple<WaveMixerStream32, IDisposable> mixer = PlaybackMixing.ConstructMixer(GetProjectClips(project));
			var wave16Stream = new Wave32To16Stream(mixer.Item1);
			return Tuple.Create((Stream)wave16Stream, (IDisposable)new DelegateDisposable(() =>
			{
				mixer.Item2.Dispose();
				wave16Stream.Dispose();
			}));
		}

		private static IEnumerable<MixClip> GetProjectClips(Project project)
		{
			// Each clip's entries are shifted by that clip's start in the project, which puts all
			// entries on one project timeline.
			return project.Clips.Select(x => GetClipAudio(x, ProjectFunc.GetClipStartTime(project, x), project)).SelectMany(x => x).ToList();
		}

		static IEnumerable<MixClip> GetClipAudio(Clip clip, TimeSpan clipStartTime, Project project)
		{
			foreach (AudioTrack track in clip.Tracks.OfType<AudioTrack>())
			{
				foreach (AudioClip audioClip in track.AudioClips)
				{
					if (!audioClip.Source.FileExists())
						continue;

					// The opened stream belongs to the MixClip from here on; it is disposed here
					// only when the inspector rejects it.
					Stream audioStream = audioClip.Source.OpenStream();
					if (!AudioFileInspector.IsFileReadable(audioStream, audioClip.Source.AbsolutePath))
					{
						audioStream.Dispose();
						continue;
					}

					yield return new MixClip
					{
						Data = audioStream,
						AudioType = audioClip.Source.GetAudioType(),
						StartTime = clipStartTime + audioClip.StartTime.Current,
						SourceOffset = audioClip.SourceStart.Current,
						SourceLength = audioClip.SourceLength.Current,
						Volume = audioClip.Volume,
					};
				}
			}
		}
	}
}
