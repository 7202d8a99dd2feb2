/*
 * Acts as a hub of Rx subjects that let view models signal one another: stop playback, a track
 * frame whose thumbnail is stale, a captured frame, and color-pick requests and results. Stop,
 * thumbnail and capture signals are pushed through this class's methods and exposed as
 * IObservable, while the color-pick subjects are public fields that callers push to and subscribe
 * on directly. The constructor hooks tab changes to StopAllPlayback.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	public class ViewModelMessaging
	{
		private readonly Subject<Unit> stopPlayback = new Subject<Unit>();
		public IObservable<Unit> StopPlayback { get { return this.stopPlayback; } }

		/// <summary>
		/// Each notice pairs the track with the frame index whose thumbnail must be redrawn.
		/// </summary>
		private readonly Subject<Tuple<Track, int>> thumbInvalidated = new Subject<Tuple<Track, int>>();
		public IObservable<Tuple<Track, int>> ThumbInvalidated { get { return this.thumbInvalidated; } }

		private readonly Subject<Unit> frameCaptured = new Subject<Unit>();
		public IObservable<Unit> FrameCaptured { get { return this.frameCaptured; } }

		public Subject<bool> RequestLivePickColor = new Subject<bool>();
		public Subject<System.Windows.Media.Color> LiveColorPicked = new Subject<System.Windows.Media.Color>();
		public Subject<System.Tuple<object, ColorPickType>> RequestStoredPickColor = new Subject<Tuple<object, ColorPickType>>();
		public Subject<System.Tuple<System.Windows.Media.Color, object>> StoredColorPickChanged = new Subject<Tuple<System.Windows.Media.Color, object>>();
		public Subject<Unit> StoredColorPickFinished = new Subject<Unit>();

		public ViewModelMessaging(TabController tabController)
		{
			// Stop playback when tabs change.
			tabController.WhenTabChanges(this.StopAllPlayback);
		}

		public void NotifyFrameCaptured()
		{
			this.frameCaptured.OnNext(Unit.unit);
		}

		public void StopAllPlayback()
		{
			this.stopPlayback.OnNext(Unit.unit);
		}

		public void InvalidateThumb(Track track, int frameIndex)
		{
			this.thumbInvalidated.OnNext(new Tuple<Track, int>(track, frameIndex));
		}
	}
}
