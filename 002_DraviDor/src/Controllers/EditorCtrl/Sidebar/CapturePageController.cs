using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DraviDor.Capture;
using DraviDor.Model;
using DraviDor.View3.Pages;
using DraviDor.WpfHelpers;
using Microsoft.Win32;
using System.Threading;
using XamlTranslate;
using System.Globalization;

namespace DraviDor.Controllers.EditorCtrl.Sidebar
{
	/// <summary>
	/// Wires the capture sidebar to the models. Every subscription ends when the lifetime token is
	/// cancelled.
	/// </summary>
	public class CapturePageController
	{
		public CapturePageController(CancellationToken lifetime, CapturePageView view, Project project, Clip clip, ApplicationModel appModel, AppCommands commands, AppQueries queries, ViewState viewState)
		{
			//=== No-camera overlay message ===
			queries.NumVideoDevices ().Subscribe (x => {
				// The overlay shows only when there are exactly zero video devices.
				view.noCameraOverlay.Visibility = x == 0 ? Visibility.Visible : Visibility.Collapsed;
			}, lifetime);

			//=== Capture device selector ===
			//populate capture device list
			queries.GetCaptureDevices().Subscribe(x =>
			{
				// Clear out the combo box of existing items
				view.cameraCombo.Items.Clear();

				// ...and replace with the new items
				foreach (CaptureInput i in x)
					view.cameraCombo.Items.Add(i);

			}, lifetime);

			// Show which capture device is selected
			queries.GetSelectedCaptureDevice().Subscribe(x => 
			{
				view.cameraCombo.SelectedItem = x;
			}, lifetime);
			
			// Select different capture device
			WpfEventObserver.SelectionChanged(lifetime, view.cameraCombo, () =>
			{
				commands.SetCaptureStream((CaptureInput)view.cameraCombo.SelectedItem);
			});
			
			//=== Mirror/Flip selector ===
			//populate combo box items
			appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, language =>
			{
				// blow away old orientation options
				view.orientationCombo.Items.Clear();

				// add a new option for each possible orientation option
				foreach (var option in AllOrientationsForLanguage(language))
					view.orientationCombo.Items.Add(option);

				// select the current orientation option
				view.orientationCombo.SelectedItem = new OrientationViewModel(viewState.LiveTransform.Current, language);
			});

			//show current orientation
			viewState.LiveTransform.LatestValue(lifetime, x =>
			{
				// The new wrapper selects the matching list item because equality compares
				// transform and language, so it must use the same language the items were built
				// with.
				view.orientationCombo.SelectedItem = new OrientationViewModel(x, appModel.ScreenState.ViewState.CurUILanguage.Current);
			});

			// change orientation
			WpfEventObserver.SelectionChanged(lifetime, view.orientationCombo, () => 
			{
				// Clearing the items on a language change raises this handler with no selection,
				// and a null item must not reach the live transform.
				if (view.orientationCombo.SelectedItem != null)
					viewState.LiveTransform.Current = ((OrientationViewModel)view.orientationCombo.SelectedItem).CaptureFeedTransform;
			});

			//=== Capture settings button ===
			view.cameraSettingsButton.WhenClicked(lifetime, () => {
				appModel.CaptureModule.ShowPropertyPage();
			});

			//=== Import stills button ===
			view.importStillsButton.WhenClicked(lifetime, () => {
				ImportStills(commands, project, clip);
			});

			//=== Timelapse export button ===
			view.timelapseButton.WhenClicked(lifetime, () => {
				appModel.ScreenState.ShowDialog(ModalDialog.Timelapse, null);
			});

			//=== OnionSkin Layers selector ===
			//show current data, and updates when refreshed
			viewState.OnionSkinLayers.LatestValue(lifetime, x =>
			{
				// change selected index which doesn't call "change" handler if value already
				view.onionSkinCombo.SelectedIndex = x;

				// hide balance if onion skin is turned off (hack)
				view.onionSkinContainer.Visibility = x <= 0 ? Visibility.Collapsed : Visibility.Visible;
			});

			// initially populate the combo box with values
			appModel.ScreenState.ViewState.CurUILanguage.LatestValue(lifetime, (a => 
			{
				// Setting the same index again raises no change, so clearing it first makes the
				// next assignment a real change after the UI language changes.
				view.onionSkinCombo.SelectedIndex = -1;
				view.onionSkinCombo.SelectedIndex = viewState.OnionSkinLayers.Current;
			}));

			// on selected index change, change the onion skin layers
			WpfEventObserver.SelectionChanged(lifetime, view.onionSkinCombo, () => 
			{
				// Clearing the index on a language change raises this handler with -1, which must
				// not reach the layer setting.
				if (view.onionSkinCombo.SelectedIndex >= 0)
					viewState.OnionSkinLayers.Current = view.onionSkinCombo.SelectedIndex;
			});

			//=== OnionSkin Balance slider ===
			//show current data, and updates when refreshed
			viewState.OnionSkinBalance.LatestValue(lifetime, x => {
				// set value without raising "change" event
				view.onionSkinBalance.Value = x;
			});

			// update when value is changed
			view.onionSkinBalance.WhenValueChanged(lifetime, x => {
				viewState.OnionSkinBalance.Current = x;
			});

			// Disable balance control if onion skin layers is 0 (Off)
			viewState.OnionSkinLayers.LatestValue(lifetime, x => {
				// Balance means nothing with zero layers (Off), so it is only enabled for one or
				// more.
				if (x > 0) view.onionSkinBalance.IsEnabled = true;
				else view.onionSkinBalance.IsEnabled = false;
			});

			//=== Live Greenscreen ===
			viewState.CaptureChromaKeySettings.LatestValue(lifetime, x => {
				// set isChecked accordingly without raising change event
				view.chromaKeyOn.IsChecked = x.Enabled;
				view.chromaKeyOff.IsChecked = !x.Enabled;

				// show live chroma controls only while enabled
				view.liveChromaContainer.Visibility = x.Enabled ? Visibility.Visible : Visibility.Collapsed;
			});

			//Checked setting is tied back to live chroma enabled setting
			BindingListener.WhenChanged<bool>(lifetime, view.chromaKeyOn, ToggleButton.IsCheckedProperty, x => {
				// The on and off toggles both write the same setting, so checking either one keeps
				// them opposite.
				viewState.SetChromaEnabled(x);
			});
			BindingListener.WhenChanged<bool>(lifetime, view.chromaKeyOff, ToggleButton.IsCheckedProperty, x => {
				viewState.SetChromaEnabled(!x);
			});

			//Tolerance setting control
			viewState.CaptureChromaKeySettings.LatestValue(lifetime, x => {
				// set value without raising "change" event
				view.chromaTolerance.Value = x.Tolerance;
				view.chromaSmoothing.Value = x.Smoothing;
				view.chromaColor.Fill = new SolidColorBrush(x.Color);
			});

			// update when value is changed
			view.chromaTolerance.WhenValueChanged(lifetime, viewState.SetChromaTolerance);
			view.chromaSmoothing.WhenValueChanged(lifetime, viewState.SetChromaSmoothing);

			// Sample color
			view.pickColorButton.WhenClicked(lifetime, () => {
				appModel.ScreenState.ViewModelMessaging.RequestLivePickColor.OnNext(true);
			});
			// Picking a colour also turns keying on, so the pick takes effect at once.
			appModel.ScreenState.ViewModelMessaging.LiveColorPicked.Subscribe (x => {
				viewState.SetChromaColor (x);
				viewState.SetChromaEnabled (true);
			}, lifetime);

			//=== Capture format ===
			//populate capture format list
			queries.GetFormats().Select(x => x.Select(y => new FormatViewModel(y))).Subscribe(x =>
			{
				// Clear out the combo box of existing items
				view.formatsCombo.Items.Clear();

				// ...and replace with the new items
				foreach (FormatViewModel i in x)
					view.formatsCombo.Items.Add(i);

			}, lifetime);
			
			// Show current capture format
			queries.GetCurrentFormat().Subscribe(x => 
			{
				// Having no current format clears the selection instead of leaving the old one.
				view.formatsCombo.SelectedItem = x.HasValue ? new FormatViewModel(x.Value) : null;
			}, lifetime);
			
			// Change capture format when user selects
			WpfEventObserver.SelectionChanged(lifetime, view.formatsCombo, () =>
			{
				// A cleared selection is passed on as a null format.
				if (view.formatsCombo.SelectedItem == null)
					commands.SetCaptureStreamFormat(null);
				else
					commands.SetCaptureStreamFormat(((FormatViewModel)view.formatsCombo.SelectedItem).Format);
			});
			
			// Disable format combobox if a delay is preventing anything
			queries.CameraStatus().Subscribe(x =>
			{
				// The format can only be changed while the camera is Ready.
				view.formatsCombo.IsEnabled = x == CameraStatus.On;
			}, lifetime);

			// Disable capture settings button if a delay is preventing anything
			queries.CameraStatus().Subscribe(x =>
			{
				// Settings open only while the camera is Ready, the same as the format list.
				view.cameraSettingsButton.IsEnabled = x == CameraStatus.On;
			}, lifetime);  
		}

		private static void ImportStills(AppCommands commands, Project project, Clip clip)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			// There is a single filter entry with a translated label, so index 1 selects it.
			dialog.Filter = TranslationManager.TranslateString("CaptureImageFiles")+"|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff";
			dialog.FilterIndex = 1;
			dialog.Multiselect = true;
			
			// ShowDialog returns a nullable bool, and a cancel or close gives false, so nothing is
			// imported.
			if (dialog.ShowDialog() == true)
				commands.ImportFrames(project, clip, dialog.FileNames);
		}

		private static IEnumerable<OrientationViewModel> AllOrientationsForLanguage(CultureInfo language)
		{
			// ToList builds the wrappers once, so the combo gets a fixed set of items.
			return SortedTransforms().Select(x => new OrientationViewModel(x, language)).ToList();
		}

		private static IEnumerable<CaptureFeedTransform> SortedTransforms()
		{
			// This order sets the order shown in the orientation list.
			yield return CaptureFeedTransform.None;
			yield return CaptureFeedTransform.FlipHorizontal;
			yield return CaptureFeedTransform.FlipVertical;
			yield return CaptureFeedTransform.Rotate180;
		}
	}

	public class FormatViewModel
	{
		private DraviDor.Model.CaptureInputFormat format;
		internal DraviDor.Model.CaptureInputFormat Format
		{
			get { return this.format; }
		}

		public FormatViewModel(DraviDor.Model.CaptureInputFormat format)
		{
			this.format = format;
		}

		/// <summary>
		/// Two formats are equal when compression, width and height all match, so a fresh wrapper
		/// can select the matching combo item.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Null or any other type is never equal.
			if (!(obj is FormatViewModel)) return false;
			FormatViewModel other = (FormatViewModel)obj;
			
			return
				format.Compression == other.format.Compression &&
				format.Width       == other.format.Width &&
				format.Height      == other.format.Height;
		}
		
		/// <summary>
		/// Hashes only the fields Equals compares. XOR ignores order, so 640 x 480 and 480 x 640
		/// with the same compression share a hash and are told apart by Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return Format.Compression.GetHashCode() ^
				   Format.Width      .GetHashCode() ^
				   Format.Height     .GetHashCode();
		}
		
		/// <summary>
		/// Compression is not shown, so two formats that differ only in compression look the same
		/// in the list.
		/// </summary>
		public override string ToString()
		{
			return format.Width.ToString()+" x "+format.Height.ToString();
		}
	}

	public class OrientationViewModel
	{
		private CultureInfo uiLanguage;

		public OrientationViewModel(CaptureFeedTransform transform, CultureInfo uiLanguage)
		{
			CaptureFeedTransform = transform;
			this.uiLanguage = uiLanguage;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is OrientationViewModel)) return false;
			var other = (OrientationViewModel)obj;

			// object.Equals treats two null languages as equal and does not throw on null.
			var languageEqual = object.Equals(other.uiLanguage, uiLanguage);
			return CaptureFeedTransform == other.CaptureFeedTransform &&  languageEqual;
		}

		public override int GetHashCode()
		{
			// A null language hashes to 0 so it stays consistent with Equals.
			var languageHashCode = uiLanguage != null ? uiLanguage.GetHashCode() : 0; 
			return CaptureFeedTransform.GetHashCode() ^ languageHashCode;
		}

		public override string ToString()
		{
			return DisplayNameForTransform(CaptureFeedTransform);
		}

		private static string DisplayNameForTransform(CaptureFeedTransform transform)
		{
			switch (transform)
			{
				case CaptureFeedTransform.None: return TranslationManager.TranslateString("CaptureTransformNone");
				case CaptureFeedTransform.FlipHorizontal: return TranslationManager.TranslateString("CaptureTransformFlipHorizontal");
				case CaptureFeedTransform.FlipVertical: return TranslationManager.TranslateString("CaptureTransformFlipVertical");
				case CaptureFeedTransform.Rotate180: return TranslationManager.TranslateString("CaptureTransformRotate180");
				// A transform with no translation key shows its enum name.
				default: return transform.ToString();
			}
		}

		public CaptureFeedTransform CaptureFeedTransform { get; private set; }
	}
}
