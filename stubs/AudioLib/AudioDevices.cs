// Stand-in for the AudioLib audio library: capture devices, level metering and recording handed on to NAudio's WaveIn (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using AudioLib.AudioDevices;
using NAudio.Wave;

namespace AudioLib
{
    /// <summary>
    /// The program's audio host: input level metering and the players it has started.
    /// </summary>
    public class AudioController
    {
        /// <summary>
        /// Meters device #deviceIndex: onVolume(deviceIndex, peak 0..1) for every recorded buffer,
        /// until the result is disposed.
        /// </summary>
        public IDisposable ListenForVolumeChanges(int deviceIndex, Action<int, double> onVolume)
        {
            return WaveInListener.Start(deviceIndex, (format, e) =>
            {
                var block = new byte[e.BytesRecorded];
                Buffer.BlockCopy(e.Buffer, 0, block, 0, e.BytesRecorded);
                onVolume(deviceIndex, SampleAggregator.GetMaxSample(block, format.BitsPerSample / 8, typeof(short)));
            });
        }

        /// <summary>
        /// Stops every playback still running, as when a project is closed.
        /// </summary>
        public void Flush()
        {
            MixPlayback.StopAll();
        }
    }

    /// <summary>
    /// A sound input device. Devices are equal when their names are, so a new list still finds the
    /// selected device.
    /// </summary>
    public class AudioDevice
    {
        public string ProductName { get; private set; }

        internal AudioDevice(string productName)
        {
            ProductName = productName;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AudioDevice;
            return other != null && other.ProductName == ProductName;
        }

        public override int GetHashCode()
        {
            return ProductName.GetHashCode();
        }

        public override string ToString()
        {
            return ProductName;
        }
    }

    /// <summary>
    /// The sound input devices, checked again every two seconds until the lifetime ends. Where the
    /// system has no wave audio (no winmm) the list is empty and stays so.
    /// </summary>
    public class AudioDeviceEnumerator
    {
        private readonly Subject<Unit> refreshed = new Subject<Unit>();
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly Timer timer;

        public IList<AudioDevice> Devices { get; private set; }

        public IObservable<Unit> Refreshed
        {
            get { return refreshed; }
        }

        public AudioDeviceEnumerator(CancellationToken lifetime)
        {
            bool available;
            Devices = ReadDevices(out available);
            if (available)
            {
                timer = new Timer(x => Poll(), null, 2000, 2000);
                lifetime.Register(() => timer.Dispose());
            }
        }

        private void Poll()
        {
            bool available;
            IList<AudioDevice> current;
            try
            {
                current = ReadDevices(out available);
            }
            catch (NAudio.MmException)
            {
                // A device went away while being read; the next check sees the settled list.
                return;
            }
            if (current.SequenceEqual(Devices))
            {
                return;
            }
            // Changes are published on the thread that made the enumerator when it has a context.
            if (context != null)
            {
                context.Post(x => Publish(current), null);
            }
            else
            {
                Publish(current);
            }
        }

        private void Publish(IList<AudioDevice> current)
        {
            Devices = current;
            refreshed.OnNext(Unit.Default);
        }

        private static IList<AudioDevice> ReadDevices(out bool available)
        {
            var devices = new List<AudioDevice>();
            try
            {
                int count = WaveIn.DeviceCount;
                for (int i = 0; i < count; i++)
                {
                    devices.Add(new AudioDevice(WaveIn.GetCapabilities(i).ProductName));
                }
                available = true;
            }
            catch (DllNotFoundException)
            {
                available = false;
            }
            catch (EntryPointNotFoundException)
            {
                available = false;
            }
            return devices.AsReadOnly();
        }
    }
}

namespace AudioLib.AudioDevices
{
    /// <summary>
    /// Records from sound input devices.
    /// </summary>
    public class Devices
    {
        /// <summary>
        /// Records device #deviceIndex as 44.1 kHz 16-bit stereo; onData gets every buffer on the
        /// thread that started the recording (the recording thread when that has no context) until
        /// the result is disposed.
        /// </summary>
        public IDisposable StartListening(int deviceIndex, Action<WaveFormat, WaveInEventArgs> onData)
        {
            return WaveInListener.Start(deviceIndex, onData);
        }
    }

    /// <summary>
    /// One WaveInEvent recording. After Dispose returns no more buffers are delivered.
    /// </summary>
    internal class WaveInListener : IDisposable
    {
        private readonly object gate = new object();
        private readonly WaveInEvent waveIn;
        private readonly Action<WaveFormat, WaveInEventArgs> onData;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private bool stopped;

        private WaveInListener(int deviceIndex, Action<WaveFormat, WaveInEventArgs> onData)
        {
            this.onData = onData;
            waveIn = new WaveInEvent();
            waveIn.DeviceNumber = deviceIndex;
            waveIn.WaveFormat = new WaveFormat(44100, 16, 2);
            waveIn.DataAvailable += DataAvailable;
        }

        public static IDisposable Start(int deviceIndex, Action<WaveFormat, WaveInEventArgs> onData)
        {
            var listener = new WaveInListener(deviceIndex, onData);
            try
            {
                listener.waveIn.StartRecording();
            }
            catch
            {
                listener.waveIn.Dispose();
                throw;
            }
            return listener;
        }

        private void DataAvailable(object sender, WaveInEventArgs e)
        {
            if (context != null)
            {
                // NAudio fills the same buffer again, so a copy is handed on.
                var copy = new byte[e.BytesRecorded];
                Buffer.BlockCopy(e.Buffer, 0, copy, 0, e.BytesRecorded);
                context.Post(x => Deliver(new WaveInEventArgs(copy, copy.Length)), null);
            }
            else
            {
                Deliver(e);
            }
        }

        private void Deliver(WaveInEventArgs e)
        {
            lock (gate)
            {
                if (!stopped)
                {
                    onData(waveIn.WaveFormat, e);
                }
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (stopped)
                {
                    return;
                }
                stopped = true;
            }
            waveIn.DataAvailable -= DataAvailable;
            waveIn.StopRecording();
            waveIn.Dispose();
        }
    }
}
