using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DraviDor.Logging;
using AudioLib;

namespace DraviDor.Model
{
	/// <summary>
	/// Tracks the chosen capture device and republishes its input level; disposing stops the level
	/// listener, the auto-select subscription and the device enumerator.
	/// </summary>
	public class AudioCaptureModule : IDisposable
	{
		private readonly AudioController audioController;
		private readonly ILogger logger;

		private readonly AudioDeviceEnumerator deviceEnum;

		private readonly CancellationTokenSource lifetimeSrc = new CancellationTokenSource();

		private AudioDevice selectedDevice;

		private Subject<AudioDevice> selectedDeviceSubject = new Subject<AudioDevice>();
		private BehaviorSubject<double> signalVolume = new BehaviorSubject<double>(0);

		private IDisposable volumeListener;
		private IDisposable autoSelectListener;

		public AudioCaptureModule(AudioController audioController, ILogger logger)
		{
			this.logger = logger;
			this.audioController = audioController;

			deviceEnum = new AudioDeviceEnumerator(lifetimeSrc.Token);

			// Whenever the device list changes and the current selection is gone, the first listed
			// device is picked; an empty list leaves the stale selection in place.
			autoSelectListener = GetDevices().Subscribe(x =>
			{
				if (!x.Contains(selectedDevice) && x.Count > 0)
				{
					// Auto-select first device if we currently don't have a device selected
					SetSelectedDevice(x.First());
				}
			});
		}

		public void Dispose()
		{
			if(volumeListener != null)
			{
				volumeListener.Dispose();
				volumeListener = null;
			}

			if(autoSelectListener != null)
			{
				autoSelectListener.Dispose();
				autoSelectListener = null;
			}

			lifetimeSrc.Cancel();
		}

		public IEnumerable<AudioDevice> CurrentDevices()
		{
			return deviceEnum.Devices;
		}

		/// <summary>
		/// This observable will dispatch a device list whenever a change is detected.  It will also dispatch 
		/// the current device list as soon as its subscribed.
		/// </summary>
		/// <returns></returns>
		public IObservable<IList<AudioDevice>> GetDevices()
		{
			return deviceEnum.Refreshed.Select(x => deviceEnum.Devices)
				.Prime(deviceEnum.Devices);
		}

		public void SetSelectedDevice(AudioDevice device)
		{
			selectedDevice = device;

			if(volumeListener != null)
			{
				volumeListener.Dispose();
				volumeListener = null;
			}

			// The level listener is keyed by position in the device list, so a device no longer
			// listed gets no listener but is still published as selected.
			if(selectedDevice != null && deviceEnum.Devices.Contains(selectedDevice))
			{
				volumeListener = audioController.ListenForVolumeChanges(deviceEnum.Devices.IndexOf(selectedDevice), (deviceIndex, volume) =>
				{
					signalVolume.OnNext(volume);
				});
			}

			// Subscribers see the new device even when it is null or absent from the list.
			selectedDeviceSubject.OnNext(device);
		}

		/// <summary>
		/// This observable dispatches whenever the currently selected device has changed.
		/// It also immediately dispatches the currently selected device value.
		/// </summary>
		/// <returns></returns>
		public IObservable<AudioDevice> GetSelectedDevice()
		{
			// New subscribers get the current selection first, which may be null before any device
			// appears.
			return selectedDeviceSubject.Prime(selectedDevice);
		}

		/// <summary>
		/// This observable dispatches a continual stream of volume updates from the device selected
		/// </summary>
		/// <returns></returns>
		public IObservable<double> GetSignalVolume()
		{
			return signalVolume;
		}

		/// <summary>
		/// Returns -1 when nothing is selected or the selection has left the list.
		/// </summary>
		public int SelectedDeviceIndex()
		{
			return deviceEnum.Devices.IndexOf(selectedDevice);
		}
	}
}
