/*
 * Wraps one video capture stream. It opens a VideoCapture on the given stream and format and
 * republishes every captured buffer through Samples. At construction it records which device
 * properties report a supported range. Property reads and writes use a normalized scale where 0 is
 * the range minimum and 1 the maximum, and requested values are cached per property. Dispose
 * detaches the sample handler and releases the capture, and a second call does nothing.
 */
using MediaCapture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;

namespace DraviDor.Capture
{
    public class CaptureInterface
    {
        private VideoCapture videoCapture;
        private Subject<VideoBuffer> samples = new Subject<VideoBuffer>();
        private Dictionary<DeviceProperty, PropertyRange> propertyRanges;
        /// <summary>
        /// Holds the last normalized value requested for each property, including properties
        /// missing from propertyRanges. Once a property is here, GetPropertyStateNormalized reports
        /// this value instead of the device's value.
        /// </summary>
        private Dictionary<DeviceProperty, double> cachedPropertyValue = new Dictionary<DeviceProperty, double>();
        private bool isDisposed;

        public IObservable<VideoBuffer> Samples { get { return samples; } }

        public IDictionary<DeviceProperty, PropertyRange> PropertyRanges { get { return propertyRanges; } }

        public CaptureInterface(CaptureStream stream, StreamFormat? format)
        {
            if (stream == null)
            {
                throw new ArgumentException("Capture stream must not be null");
            }

            this.videoCapture = new VideoCapture(stream, format);
            this.videoCapture.SampleCaptured += SampleCaptured;

            // Keeps only the properties whose range reports IsSupported, keyed by the enum value.
            // GetPropertyRange is called once for the filter and again for the stored value.
            this.propertyRanges = Enum
                .GetValues(typeof(DeviceProperty))
                .Cast<DeviceProperty>()
                .Where(x => this.videoCapture.GetPropertyRange(x).IsSupported)
                .ToDictionary(x => x, x => this.videoCapture.GetPropertyRange(x));
        }

        public void ShowPropertyPage(IntPtr owner)
        {
            this.videoCapture.ShowPropertyPage(owner);
        }

        public Tuple<double, bool> GetPropertyStateNormalized(DeviceProperty property)
        {
            // A cached request wins over the device value, so a caller that set 0.5 reads 0.5 back
            // even if stepping put the device elsewhere. Only the auto flag is read live.
            if (cachedPropertyValue.ContainsKey(property))
            {
                var currentState = this.videoCapture.GetPropertyState(property);
                return new Tuple<double, bool>(cachedPropertyValue[property], currentState.IsAuto);
            }
            if (!propertyRanges.ContainsKey(property))
            {
                return new Tuple<double, bool>(0, false);
            }

            var range = propertyRanges[property];
            var state = this.videoCapture.GetPropertyState(property);
            // A range whose Maximum equals Minimum has no fraction to give, so it reports (0,
            // false), just like an unsupported property.
            if (range.Maximum - range.Minimum == 0)
            {
                return new Tuple<double, bool>(0, false);
            }

            // Example: Minimum 0, Maximum 200 and a device value of 50 give 50 / 200 = 0.25.
            return new Tuple<double, bool>((double)(state.Value - range.Minimum) / (double)(range.Maximum - range.Minimum), state.IsAuto);
        }

        public void SetPropertyIsAuto(DeviceProperty property, bool isAuto)
        {
            if (propertyRanges.ContainsKey(property))
            {
                var range = propertyRanges[property];
                var oldState = this.videoCapture.GetPropertyState(property);

                // Switching auto on or off keeps the manual value the device holds.
                this.videoCapture.SetPropertyState(property, new PropertyState(oldState.Value, isAuto));
            }
        }

        public void SetPropertyValueNormalized(DeviceProperty property, double value)
        {
            cachedPropertyValue[property] = value;
            if (propertyRanges.ContainsKey(property))
            {
                var range = propertyRanges[property];
                // Scales the fraction to the range width, truncates it with the int cast, snaps it
                // by dividing and multiplying by SteppingDelta, then adds Minimum. With Minimum 0,
                // Maximum 255, step 1 and value 0.5 this gives (int)127.5 = 127. Setting a value
                // always turns auto off.
                var quant = (int)(value * (range.Maximum - range.Minimum)) / range.SteppingDelta * range.SteppingDelta + range.Minimum;
                this.videoCapture.SetPropertyState(property, new PropertyState(quant, false));
            }
        }

        private void SampleCaptured(VideoBuffer buffer)
        {
            samples.OnNext(buffer);
        }

        public void Dispose()
        {
            if (!this.isDisposed)
            {
                this.isDisposed = true;
                this.videoCapture.SampleCaptured -= SampleCaptured;
                this.videoCapture.Dispose();
                this.videoCapture = null;
            }
        }
    }
}
