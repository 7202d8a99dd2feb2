/*
 * Manages camera selection and the live capture feed. It tracks the device list, the selected
 * stream and format, and at most one CaptureInterface, rebuilding that interface through
 * RefreshCapture whenever the enable flag, device or format changes. State is published through Rx
 * subjects, and each Get method hands out its subject combined with the latest known value through
 * Prime, or the bare subject when nothing is known yet. Captured samples go to the
 * onSampleCaptured callback unless the suspend flag is set. Device plug and unplug events can
 * change the selection on their own.
 */
using Ionic.Zip;
using MediaCapture;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace DraviDor.Capture
{
    public class CaptureModule
    {
        /// <summary>
        /// The subjects below are the push side of the Get methods. They are only ever fed by this
        /// class.
        /// </summary>
        private Subject<int> numVideoDevices = new Subject<int>();
        private Subject<IEnumerable<CaptureStream>> devices = new Subject<IEnumerable<CaptureStream>>();
        private Subject<IEnumerable<Tuple<DeviceProperty, bool>>> supportedCameraProperties = new Subject<IEnumerable<Tuple<DeviceProperty, bool>>>();
        private Subject<Tuple<DeviceProperty, CameraPropertyState>> cameraPropertyChanges = new Subject<Tuple<DeviceProperty, CameraPropertyState>>();
        private Subject<IEnumerable<StreamFormat>> formats = new Subject<IEnumerable<StreamFormat>>();
        private Subject<CameraStatus> cameraStatus = new Subject<CameraStatus>();
        private Subject<CaptureStream> selectedDeviceStream = new Subject<CaptureStream>();
        private Subject<StreamFormat?> formatStream = new Subject<StreamFormat?>();

        public IObservable<IEnumerable<Tuple<DeviceProperty, bool>>> SupportedCameraProperties { get { return supportedCameraProperties; } }

        public IObservable<Tuple<DeviceProperty, CameraPropertyState>> CameraPropertyChanges { get { return cameraPropertyChanges; } }

        /// <summary>
        /// Non-null only while a feed is running. CreateCaptureFeed sets it and DestroyCaptureFeed
        /// clears it, and every property call checks it first.
        /// </summary>
        private CaptureInterface CaptureInterface = null;
        private IDisposable captureInterfaceSubscription = null;

        private DeviceEnumerator DeviceEnumerator;
        private IEnumerable<StreamFormat> latestFormats = null;
        private CameraStatus latestCameraStatus = CameraStatus.Off;
        private CaptureStream selectedCaptureStream = null;
        private StreamFormat? selectedStreamFormat = null;

        /// <summary>
        /// Starts true, so a device selected before enableCameraFeed emits anything starts
        /// capturing at once.
        /// </summary>
        private bool enableFeed = true;
        private bool suspend = false;

        private DraviDor.Logging.ILogger logger;
        private readonly IntPtr mainWindowHandle;

        private Action<VideoBuffer> onSampleCaptured;

        public CaptureModule(IObservable<bool> enableCameraFeed, IObservable<bool> suspendCameraFeed, DraviDor.Logging.ILogger logger, Action<VideoBuffer> onSampleCaptured, IntPtr mainWindowHandle)
        {
            this.onSampleCaptured = onSampleCaptured;
            this.logger = logger;
            this.mainWindowHandle = mainWindowHandle;
            // Suspending does not stop the device. The sample subscription in CreateCaptureFeed
            // simply drops frames while the flag is set.
            suspendCameraFeed.Subscribe(x => { this.suspend = x; });
            this.CaptureInterface = null;

            this.logger.LogInfo("=== Constructing device enumerator ===");
            this.DeviceEnumerator = new DeviceEnumerator(new CaptureLoggerWrapper(logger));
            this.DeviceEnumerator.VideoDevices.CollectionChanged += VideoDevices_CollectionChanged;
            // Sets the initial Off status before any feed can be created, so GetCameraStatus has a
            // value from the start.
            this.SetCameraStatus(CameraStatus.Off);

            enableCameraFeed.Subscribe(x =>
            {
                enableFeed = x;
                // Every enable or disable signal rebuilds or tears down the feed, even when the
                // flag value has not changed.
                this.RefreshCapture();
            });

            this.logger.LogInfo("=== Capture module constructed. Video device count is " + this.DeviceEnumerator.VideoDevices.Count + " ===");

            // Picks the first device when devices already exist. Later plug-ins are handled in
            // VideoDevices_CollectionChanged.
            if (this.DeviceEnumerator.VideoDevices.Count > 0)
            {
                this.SetSelectedCaptureStream(this.DeviceEnumerator.VideoDevices[0]);
            }
        }

        public void Shutdown()
        {
            try
            {
                // Clears the enable flag and tears down the feed. Any exception during teardown is
                // swallowed.
                enableFeed = false;
                this.RefreshCapture();
            }
            catch { }
        }

        public void ShowPropertyPage()
        {
            if (this.CaptureInterface != null)
            {
                this.CaptureInterface.ShowPropertyPage(mainWindowHandle);
            }
        }

        private void VideoDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.logger.LogInfo("> Entered VideoDevices_CollectionChanged");
            this.logger.LogInfo("Video device count is " + this.DeviceEnumerator.VideoDevices.Count);
            this.numVideoDevices.OnNext(this.DeviceEnumerator.VideoDevices.Count);
            this.devices.OnNext(this.DeviceEnumerator.VideoDevices);
            // When the first device arrives into an empty list it becomes the selection. The
            // Contains check below then passes, so the feed is not restarted a second time.
            if (e.Action == NotifyCollectionChangedAction.Add && this.DeviceEnumerator.VideoDevices.Count == 1)
            {
                this.SetSelectedCaptureStream(this.DeviceEnumerator.VideoDevices[0]);
            }

            // If the selected device was removed, or nothing was selected, the selection falls
            // back to the first remaining device, or to null when none remain.
            if (!this.DeviceEnumerator.VideoDevices.Contains(this.selectedCaptureStream))
            {
                if (this.DeviceEnumerator.VideoDevices.Count > 0)
                {
                    this.SetSelectedCaptureStream(this.DeviceEnumerator.VideoDevices[0]);
                }
                else
                {
                    this.SetSelectedCaptureStream(null);
                }
            }
            this.logger.LogInfo("> Exiting VideoDevices_CollectionChanged");
        }

        public CaptureStream GetCurrentSelectedCaptureStream()
        {
            return selectedCaptureStream;
        }

        private void SetCameraStatus(CameraStatus status)
        {
            this.latestCameraStatus = status;
            this.cameraStatus.OnNext(status);
        }

        public IObservable<CameraStatus> GetCameraStatus()
        {
            return this.cameraStatus.Prime(this.latestCameraStatus);
        }

        public IObservable<int> GetNumVideoDevices()
        {
            // DistinctUntilChanged stops repeated counts from reaching subscribers. For example, a
            // replace event that keeps the count at 2 emits nothing new.
            return this.numVideoDevices.DistinctUntilChanged().Prime(this.DeviceEnumerator.VideoDevices.Count);
        }

        public IObservable<IEnumerable<CaptureStream>> GetDevices()
        {
            return this.devices.Prime(this.DeviceEnumerator.VideoDevices);
        }

        public IEnumerable<CaptureStream> GetCurrentDevices()
        {
            return this.DeviceEnumerator.VideoDevices;
        }

        public void SetCameraProperty(DeviceProperty property, double value)
        {
            if (this.CaptureInterface != null)
            {
                this.CaptureInterface.SetPropertyValueNormalized(property, value);
                // Publishes the value read back through GetPropertyStateNormalized. Because of the
                // cache, this is the requested fraction, not the stepped device value.
                this.RefreshCameraProperty(property);
            }
        }

        public void SetCameraPropertyIsAuto(DeviceProperty property, bool isAuto)
        {
            if (this.CaptureInterface != null)
            {
                this.CaptureInterface.SetPropertyIsAuto(property, isAuto);
                this.RefreshCameraProperty(property);
            }
        }

        public IObservable<Tuple<DeviceProperty, CameraPropertyState>> GetCameraPropertyChanges()
        {
            if (this.CaptureInterface == null)
            {
                return this.cameraPropertyChanges;
            }
            // With a feed running, a subscriber first receives the current normalized state of
            // every supported property, then live changes from cameraPropertyChanges.
            return this.CaptureInterface.PropertyRanges.Keys.Select(x => new Tuple<DeviceProperty, CameraPropertyState>(x, ToPropertyState(this.CaptureInterface.GetPropertyStateNormalized(x)))).ToObservable().Merge(this.cameraPropertyChanges);
        }

        private static CameraPropertyState ToPropertyState(Tuple<double, bool> state)
        {
            return new CameraPropertyState(state.Item1, state.Item2);
        }

        public IObservable<IEnumerable<Tuple<DeviceProperty, bool>>> GetSupportedCameraProperties()
        {
            if (this.CaptureInterface == null)
            {
                return this.supportedCameraProperties;
            }
            // Each supported property is paired with its CanBeAuto flag, which is the same shape
            // CreateCaptureFeed publishes when a feed starts.
            return this.supportedCameraProperties.Prime(this.CaptureInterface.PropertyRanges.Select(x => new Tuple<DeviceProperty, bool>(x.Key, x.Value.CanBeAuto)));
        }

        public IObservable<IEnumerable<StreamFormat>> GetFormats()
        {
            if (this.latestFormats == null)
            {
                return this.formats;
            }
            return this.formats.Prime(this.latestFormats);
        }

        public IObservable<CaptureStream> GetCurrentDevice()
        {
            if (this.selectedCaptureStream == null)
            {
                return this.selectedDeviceStream;
            }
            return this.selectedDeviceStream.Prime(this.selectedCaptureStream);
        }

        public IObservable<StreamFormat?> GetCurrentFormat()
        {
            if (!this.selectedStreamFormat.HasValue)
            {
                return this.formatStream;
            }
            return this.formatStream.Prime(this.selectedStreamFormat);
        }

        private void RefreshCameraProperty(DeviceProperty property)
        {
            if (this.CaptureInterface != null)
            {
                var state = this.CaptureInterface.GetPropertyStateNormalized(property);
                this.cameraPropertyChanges.OnNext(new Tuple<DeviceProperty, CameraPropertyState>(property, new CameraPropertyState(state.Item1, state.Item2)));
            }
        }

        public void SetSelectedCaptureStream(CaptureStream stream)
        {
            this.logger.LogInfo("Changing video capture stream to " + (stream != null ? stream.FriendlyName : "none"));
            this.selectedCaptureStream = stream;
            if (stream != null)
            {
                // Formats are the uncompressed ones sorted by width then height, and the default
                // is the narrowest one of at least 640x480. The format choice is reset every time
                // a device is selected.
                this.latestFormats = FormatFunctions.SortedFormatsForStream(stream);
                this.selectedStreamFormat = FormatFunctions.DefaultFormat(latestFormats);
            }
            else
            {
                // For a null stream only the format list is emptied. selectedStreamFormat keeps
                // its previous value.
                this.latestFormats = Enumerable.Empty<StreamFormat>();
            }

            // The feed is rebuilt before anything is published, so subscribers that react to the
            // new device already see the new CaptureInterface.
            this.RefreshCapture();
            // While the new device, format list and format are being published, any
            // SetSelectedStreamFormat calls that subscribers make synchronously are ignored and do
            // not restart the feed. The list is published before the chosen format so a listener
            // can fill it first.
            this.ignoreFormatChanges = true;
            this.selectedDeviceStream.OnNext(this.selectedCaptureStream);
            this.formats.OnNext(this.latestFormats);
            this.formatStream.OnNext(this.selectedStreamFormat);
            this.ignoreFormatChanges = false;
        }

        /// <summary>
        /// This tells us if the source changed a setting, causing the format to update via changes in the UI. 
        /// We don't want to push that back into the source, so we set this flag to bypass hitting the source at all. 
        /// </summary>
        private bool ignoreFormatChanges = false;

        private static bool IsEqual(StreamFormat a, StreamFormat b)
        {
            return a.Compression == b.Compression && a.Width == b.Width && a.Height == b.Height;
        }

        public void SetSelectedStreamFormat(StreamFormat? format)
        {
            // Restarts only when the presence of a format changes or its Compression, Width or
            // Height differ. Two 640x480 uncompressed formats that differ in other fields count as
            // equal, and two nulls are no change.
            if (!ignoreFormatChanges && (this.selectedStreamFormat.HasValue != format.HasValue || (format.HasValue && !IsEqual(this.selectedStreamFormat.Value, format.Value))))
            {
                this.selectedStreamFormat = format;
                this.RefreshCapture();
                this.formatStream.OnNext(format);
            }
        }

        public void RefreshCapture()
        {
            // The feed runs only when it is enabled and a device is selected. Either condition
            // failing tears it down.
            if (this.enableFeed && this.selectedCaptureStream != null)
            {
                this.CreateCaptureFeed(this.selectedCaptureStream, this.selectedStreamFormat);
            }
            else
            {
                this.DestroyCaptureFeed();
            }
        }

        private void CreateCaptureFeed(CaptureStream stream, StreamFormat? format)
        {
            // The old interface is always disposed first, so at most one device capture is open at
            // a time.
            DestroyCaptureFeed();

            try
            {
                this.CaptureInterface = new CaptureInterface(stream, format);
                // This subscription is disposed in DestroyCaptureFeed before the interface itself.
                captureInterfaceSubscription = this.CaptureInterface.Samples.Subscribe(x =>
                {
                    if (!this.suspend && this.onSampleCaptured != null)
                    {
                        this.onSampleCaptured(x);
                    }
                });
                // Tells listeners which properties the newly opened device supports and whether
                // each can be automatic.
                this.supportedCameraProperties.OnNext(this.CaptureInterface.PropertyRanges.Select(x => new Tuple<DeviceProperty, bool>(x.Key, x.Value.CanBeAuto)));
                this.SetCameraStatus(CameraStatus.On);
            }
            catch (Exception e)
            {
                this.logger.LogException(e);
                // If opening the device throws, CaptureInterface stays null, so property calls do
                // nothing and the status reads Error until the next refresh.
                this.SetCameraStatus(CameraStatus.Error);
            }
        }

        private void DestroyCaptureFeed()
        {
            if (captureInterfaceSubscription != null)
            {
                captureInterfaceSubscription.Dispose();
                captureInterfaceSubscription = null;
            }
            if (this.CaptureInterface != null)
            {
                this.CaptureInterface.Dispose();
                this.CaptureInterface = null;
                // Reports Off only when a feed actually existed, so tearing down with no feed does
                // not repeat the status.
                this.SetCameraStatus(CameraStatus.Off);
            }
        }

        /// <summary>
        /// Adapts the application logger to the logger interface that DeviceEnumerator takes,
        /// passing each call straight through.
        /// </summary>
        private class CaptureLoggerWrapper : ILogger
        {
            private DraviDor.Logging.ILogger internalLogger;

            public CaptureLoggerWrapper(DraviDor.Logging.ILogger internalLogger)
            {
                this.internalLogger = internalLogger;
            }

            public void LogInfo(string message)
            {
                internalLogger.LogInfo(message);
            }

            public void LogError(string message)
            {
                internalLogger.LogError(message);
            }

            public void LogException(Exception exception)
            {
                internalLogger.LogException(exception);
            }
        }
    }

    public class CameraPropertyInfo
    {
        public CaptureDeviceProperty Property { get; private set; }
        public bool CanBeAuto { get; private set; }

        public CameraPropertyInfo(CaptureDeviceProperty property, bool canBeAuto)
        {
            this.Property = property;
            this.CanBeAuto = canBeAuto;
        }
    }

    public class CameraPropertyState
    {
        public double Value { get; private set; }
        public bool IsAuto { get; private set; }

        public CameraPropertyState(double value, bool isAuto)
        {
            this.Value = value;
            this.IsAuto = isAuto;
        }
    }
}
