/*
 * An audio track whose clips sit in an observable collection, each covering StartTime up to
 * StartTime + SourceLength. Duration queries use the latest clip end. InsertAudioClip avoids
 * overlap in two ways: it moves a new clip past any clip covering its start, then pushes back
 * later clips it would cover.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reactive.Linq;
using AudioLib;

namespace DraviDor.Model
{
	public class AudioTrack : Track
	{
		public ObservableCollection<AudioClip> AudioClips
		{
			get
			{
				return audioClips;
			}
		}
		private ObservableCollection<AudioClip> audioClips = new ObservableCollection<AudioClip>();

		public AudioTrack(int id) : base(id)
		{
		}

		/// <summary>
		/// The result is the end of the latest-ending clip, or zero with no clips.
		/// </summary>
		public override TimeSpan GetMinimumDuration(double fps, double frameMultiplier)
		{
			if (audioClips.Count == 0)
			{
				return TimeSpan.Zero;
			}
			else
			{
				return
					audioClips.Select(x => x.StartTime.Current + x.SourceLength.Current).Max();
			}
		}

		public IObservable<TimeSpan> ObserveDuration()
		{
			// Recomputes on each collection change; the appended zero keeps Max from throwing on
			// an empty track. Changing a clip's times without changing the collection emits
			// nothing.
			return
				Observable.FromEventPattern<NotifyCollectionChangedEventArgs>(AudioClips, "CollectionChanged").Prime(null).Select(eventArgs =>
				AudioClips.Select(x => x.StartTime.Current + x.SourceLength.Current).Concat(new[] { TimeSpan.Zero }).Max());
		}

		public bool IsTrackEmptyAfter(TimeSpan time)
		{
			return AudioClips.All(x => (x.StartTime.Current + x.SourceLength.Current) <= time);
		}

		/// <summary>
		/// If any clip covers desiredTime, returns the end of the one ending last: clips at 2–5 s
		/// and 3–7 s with desiredTime 4 s give 7 s. The result is not checked again against other
		/// clips.
		/// </summary>
		public TimeSpan GetFirstFreeSpace(TimeSpan desiredTime, int? idToIgnore)
		{
			// Negative times clamp to zero.
			if (desiredTime < TimeSpan.Zero)
			{
				desiredTime = TimeSpan.Zero;
			}

			// idToIgnore leaves that clip out of the search.
			IEnumerable<AudioClip> candidateClips = (idToIgnore.HasValue) ? AudioClips.Where(x => x.Id != idToIgnore.Value) : AudioClips;
			IEnumerable<AudioClip> remainingAudioClips = candidateClips.Where(clip => clip.StartTime.Current <= desiredTime && clip.StartTime.Current + clip.SourceLength.Current > desiredTime);

			// Are there any clips in the way?
			if(remainingAudioClips.Count() > 0)
			{
				AudioClip endingFurtherest = LinqExtensions.Max(remainingAudioClips, clip => clip.StartTime.Current + clip.SourceLength.Current);
				return endingFurtherest.StartTime.Current + endingFurtherest.SourceLength.Current;
			}
			else
			{
				return desiredTime;
			}
		}

		public void InsertAudioClip(AudioClip clip)
		{
			// The clip first moves past any clip covering its start; only clips starting at or
			// after that point can collide afterwards.
			clip.StartTime.Current = GetFirstFreeSpace(clip.StartTime.Current, null);

			// given the item's desired time, will it collide with any others?
			var recordedClipsAfterThisPoint = AudioClips.Where(x => x.StartTime.Current >= clip.StartTime.Current);
			if(recordedClipsAfterThisPoint.Count() > 0)
			{
				// Collision based push-forward
				IEnumerable<AudioClip> collidingItems = recordedClipsAfterThisPoint.Where(y =>
					   y.StartTime.Current < (clip.StartTime.Current + clip.SourceLength.Current));

				if(collidingItems.Count() > 0)
				{
					// Determine how far things overshoot to make things move that far
					TimeSpan earliestStartPoint = collidingItems.Select(x => x.StartTime.Current).Min();
					if(earliestStartPoint < (clip.StartTime.Current + clip.SourceLength.Current))
					{
						TimeSpan pushDistance = clip.StartTime.Current + clip.SourceLength.Current - earliestStartPoint;
						// Every clip at or after the new start moves by the same distance, keeping
						// their spacing: a 3 s clip inserted at 1 s with another clip at 2 s
						// pushes that clip and all later ones by 2 s.
						foreach (AudioClip audioClip in recordedClipsAfterThisPoint)
						{
							audioClip.StartTime.Current = audioClip.StartTime.Current + pushDistance;
						}
					}
				}
			}

			AudioClips.Add(clip);
		}
	}
}
