/*
 * Works out the on-screen sizes for one clip in the editor timeline and publishes them as
 * observable streams. Changes to the clip's tracks, the project frame rate, the timeline zoom or
 * the clip's frame multiplier each trigger RefreshAll. RefreshAll recomputes all four values from
 * the current state and pushes them. The streams are BehaviorSubjects, so a new subscriber gets
 * the latest value at once, or the initial default if nothing has been pushed yet.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;

using DraviDor.Model;
using DraviDor.ReactiveModel;


namespace DraviDor.Controllers.EditorCtrl
{
	public class ClipSizes
	{
		private BehaviorSubject<double> smHeightStream = new BehaviorSubject<double>(ApplicationDefaults.BaseStopMotionHeight);
		private BehaviorSubject<double> pixelsPerFrameStream = new BehaviorSubject<double>(0);
		private BehaviorSubject<double> pixelsPerSecondStream = new BehaviorSubject<double>(0);
		private BehaviorSubject<double> effectiveFpsStream = new BehaviorSubject<double>(12);

		public IObservable<double> StopMotionHeight
		{
			get { return smHeightStream; }
		}

		public IObservable<double> PixelsPerFrame
		{
			get { return pixelsPerFrameStream; }
		}
		public IObservable<double> PixelsPerSecond
		{
			get { return pixelsPerSecondStream; }
		}
		public IObservable<double> EffectiveFps
		{
			get { return effectiveFpsStream; }
		}

		public ClipSizes(CancellationToken lifetime, Project project, Clip clip, Value<double> timelineZoom)
		{
			// The zoom is read through timelineZoom.Current each time the action runs, so every
			// refresh uses the current zoom rather than the value at construction.
			Action doRefresh = () => RefreshAll(clip, project, timelineZoom.Current);

			clip.Tracks.FutureChanges().Subscribe(a =>
			{
				doRefresh();
			}, lifetime);
			project.Fps.Subscribe(a =>
			{
				doRefresh();
			}, lifetime);
			timelineZoom.Listen(lifetime, doRefresh);
			clip.FrameMultiplier.Listen(lifetime, doRefresh);
		}

		private void RefreshAll(Clip clip, Project project, double timelineZoom)
		{
			// With scale s, zoom 2 and base width w, pixelsPerFrame is 2sw. With an effective rate
			// of 12 / 2 = 6 frames per second, pixelsPerSecond is 12sw.
			double scale = GetSMScale(clip);
			double pixelsPerFrame = scale * timelineZoom * ApplicationDefaults.BaseFrameWidth;
			double effectiveFps = project.Fps.Current / clip.FrameMultiplier.Current;
			double pixelsPerSecond = pixelsPerFrame * effectiveFps;
			
			this.smHeightStream.OnNext(GetSMScale(clip) * ApplicationDefaults.BaseStopMotionHeight);
			this.pixelsPerFrameStream.OnNext(pixelsPerFrame);
			this.pixelsPerSecondStream.OnNext(pixelsPerSecond);
			this.effectiveFpsStream.OnNext(effectiveFps);
		}

		private static double GetSMScale(Clip clip)
		{
			// Big scale is used only when the clip has at most one non-audio track and at most one
			// audio track. An empty clip, or one video track plus one audio track, gets big scale;
			// two non-audio tracks get small scale.
			if (clip.Tracks.Where(x => ! (x is AudioTrack)).Count() <= 1 && clip.Tracks.Where(x => x is AudioTrack).Count() <= 1)
			{
				return ApplicationDefaults.FrameBigScale;
			}
			else
			{
				return ApplicationDefaults.FrameSmallScale;
			}
		}
	}
}
