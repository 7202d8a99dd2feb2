// Stand-in for the MediaCapture camera library: the camera property ids, ranges and states (only the members DraviDor calls).
namespace MediaCapture
{
    /// <summary>
    /// Camera picture properties, numbered as the video processing amplifier numbers them.
    /// </summary>
    public enum DeviceProperty
    {
        Brightness = 0,
        Contrast = 1,
        Saturation = 3,
        Gamma = 5,
        WhiteBalance = 7
    }

    /// <summary>
    /// The range a device reports for one property; the default value reports it unsupported.
    /// </summary>
    public struct PropertyRange
    {
        public bool IsSupported { get; private set; }
        public int Minimum { get; private set; }
        public int Maximum { get; private set; }
        public int SteppingDelta { get; private set; }
        public int Default { get; private set; }
        public bool CanBeAuto { get; private set; }

        internal PropertyRange(int minimum, int maximum, int steppingDelta, int defaultValue, bool canBeAuto)
        {
            this = new PropertyRange();
            IsSupported = true;
            Minimum = minimum;
            Maximum = maximum;
            SteppingDelta = steppingDelta;
            Default = defaultValue;
            CanBeAuto = canBeAuto;
        }
    }

    /// <summary>
    /// A property's current value and whether the device sets it itself.
    /// </summary>
    public struct PropertyState
    {
        public int Value { get; private set; }
        public bool IsAuto { get; private set; }

        public PropertyState(int value, bool isAuto)
        {
            this = new PropertyState();
            Value = value;
            IsAuto = isAuto;
        }
    }
}
