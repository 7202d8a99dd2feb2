namespace DraviDor.Capture
{
    /// <summary>
    /// Properties of a capture device.
    /// </summary>
    public enum CaptureDeviceProperty
    {
        /// <summary>
        /// The brightness device property.
        /// </summary>
        Brightness = 0,
        /// <summary>
        /// The contrast device property.
        /// </summary>
        Contrast = 1,
        /// <summary>
        /// The saturation device property.
        /// </summary>
        Saturation = 3,
        /// <summary>
        /// The gamma device property.
        /// </summary>
        Gamma = 5,
        /// <summary>
        /// The white balance device property.
        /// </summary>
        WhiteBalance = 7
    }
}
