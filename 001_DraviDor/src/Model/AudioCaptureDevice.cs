/*
 * Wraps an AudioLib AudioDevice to show its product name. Equals and GetHashCode defer to the
 * wrapped device, so separate wrappers around equal devices compare equal, for example a wrapped
 * selected device and the same device in a wrapped list.
 */
using System;
using AudioLib;

namespace DraviDor.Model
{
    public class AudioCaptureDevice
    {
        private AudioDevice device;
        public AudioDevice Dev { get { return device; } }
        public string ProductName { get { return device.ProductName; } }

        public AudioCaptureDevice(AudioDevice device)
        {
            this.device = device;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is AudioCaptureDevice))
            {
                return false;
            }

            AudioCaptureDevice other = (AudioCaptureDevice)obj;
            return device.Equals(other.device);
        }

        public override int GetHashCode()
        {
            return device.GetHashCode();
        }
    }
}
