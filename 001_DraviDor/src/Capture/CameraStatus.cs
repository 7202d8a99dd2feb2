namespace DraviDor.Capture
{
    /// <summary>
    /// Operational status of the capture camera.
    /// </summary>
    public enum CameraStatus
    {
        /// <summary>
        /// Can't talk to camera.
        /// </summary>
        Off,
        /// <summary>
        /// Something went wrong.
        /// </summary>
        Error,
        /// <summary>
        /// Everything is great.
        /// </summary>
        On,
    }
}
