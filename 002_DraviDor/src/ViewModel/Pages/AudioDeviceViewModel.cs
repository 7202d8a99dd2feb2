/*
 * Wraps an audio capture device for a selection list. It displays the device's product name and
 * compares wrappers by the device they hold.
 */
using System;

namespace DraviDor.ViewModel.Pages
{
    public class AudioDeviceViewModel
    {
        private Model.AudioCaptureDevice device;
        public Model.AudioCaptureDevice Device { get { return device; } }

        public AudioDeviceViewModel(Model.AudioCaptureDevice device) { this.device = device; }

        public override string ToString()
        {
            return device.ProductName;
        }

        public override bool Equals(object obj)
        {
            // Equals and GetHashCode both delegate to the device, so a new wrapper around the
            // selected device matches the corresponding entry in a list of wrappers.
            if (!(obj is AudioDeviceViewModel)) {
                return false;
            } else {
                var vm = (AudioDeviceViewModel)obj;
                return device.Equals(vm.device);
            }
        }

        public override int GetHashCode()
        {
            return device.GetHashCode();
        }
    }
}
