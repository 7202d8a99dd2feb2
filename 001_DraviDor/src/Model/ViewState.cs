/*
 * Holds per-session view settings as reactive values: onion skin options, capture chroma key
 * settings, UI culture, live capture transform, drawing templates and the set of selected timeline
 * items. Selection changes arrive as set deltas, and the active track is derived from them.
 */
using System;
using System.Linq;
using DraviDor.ReactiveModel;
using System.Windows.Media;
using System.Reactive.Linq;
using System.Windows;
using System.Globalization;

namespace DraviDor.Model
{
	public class ViewState
	{
		public Value<int> OnionSkinLayers { get; set; } // also reactive
		public Value<double> OnionSkinBalance { get; set; } // also reactive
		public Value<bool> OnionSkinOverride { get; set; } // also reactive
		
		public Value<ChromaKeySettings> CaptureChromaKeySettings { get; set; } // also reactive
		
		/// <summary>
		/// Starts from the current thread's UI culture at construction.
		/// </summary>
		public readonly Value<CultureInfo> CurUILanguage = new Value<CultureInfo>(CultureInfo.CurrentUICulture); // also reactive
		
		ObservableSet<SelectedTimelineObject> selectedTimelineItems = new ObservableSet<SelectedTimelineObject>();
		public ObservableSet<SelectedTimelineObject> SelectedTimelineItems { get { return this.selectedTimelineItems; } }

		public PathObject TemplateObject { get; private set; }
		public TextObject TemplateTextObject { get; private set; }
		public Value<CaptureFeedTransform> LiveTransform { get; set; }

		public ViewState()
		{
			// Defaults.
			this.OnionSkinLayers = new Value<int>(ApplicationDefaults.DefaultOnionSkinLayers);
			this.OnionSkinBalance = new Value<double>(ApplicationDefaults.DefaultOnionSkinBalance);
			this.OnionSkinOverride = new Value<bool>(false);
			this.CaptureChromaKeySettings = new Value<ChromaKeySettings>(ApplicationDefaults.DefaultChromaKeySettings);
			
			// Templates for new drawing.
			this.TemplateObject = DrawingDefaults.DefaultTemplateObject;
			this.TemplateTextObject = DrawingDefaults.DefaultTemplateTextObject;
			// The live capture feed starts with no transform.
			this.LiveTransform = new Value<CaptureFeedTransform>(CaptureFeedTransform.None);
		}

		public void ApplySelectionChange(SetDelta delta, Track track)
		{
			// Retain all existing selections on other tracks.
			var other = this.SelectedTimelineItems.Where(y => y.Track != track);

			// The incoming delta is merged with one built from selections on other tracks, and the
			// combined delta is pushed through ChangesIn in a single OnNext.
			var totalDelta = SetDelta.Union(delta, new SetDelta(null, other));

			this.SelectedTimelineItems.ChangesIn.OnNext(totalDelta);
		}

		public void SetChromaEnabled(bool isEnabled)
		{
			// Each chroma setter reads Current, changes one field and assigns the value back to
			// Current, so every update goes through the Value setter instead of only changing a
			// field.
			var chromaSettings = this.CaptureChromaKeySettings.Current;
			chromaSettings.Enabled = isEnabled;
			this.CaptureChromaKeySettings.Current = chromaSettings;
		}

		public void SetChromaTolerance(double tolerance)
		{
			var chromaSettings = this.CaptureChromaKeySettings.Current;
			chromaSettings.Tolerance = tolerance;
			this.CaptureChromaKeySettings.Current = chromaSettings;
		}

		public void SetChromaSmoothing(double smoothing)
		{
			var chromaSettings = this.CaptureChromaKeySettings.Current;
			chromaSettings.Smoothing = smoothing;
			this.CaptureChromaKeySettings.Current = chromaSettings;
		}

		public void SetChromaColor(System.Windows.Media.Color color)
		{
			var chromaSettings = this.CaptureChromaKeySettings.Current;
			chromaSettings.Color = color;
			this.CaptureChromaKeySettings.Current = chromaSettings;
		}

		public IObservable<Track> GetActiveTrack()
		{
			// Maps each selection change to the track of the first selected item, or null when
			// nothing is selected; with items on several tracks, the set's enumeration order
			// decides which track wins.
			return this.SelectedTimelineItems.ChangesOut
				.Select(delta => this.SelectedTimelineItems.Count == 0 ? null : this.SelectedTimelineItems.First().Track)
				.Prime(null); // Prime because this observable depends on external state.
		}
	}
}
