namespace DraviDor.Model
{
    /// <summary>
    /// Default settings for new projects.
    /// </summary>
    public static class ProjectDefaults
    {
        /// <summary>
        /// Default frames per second.
        /// </summary>
        public const double DefaultFps = 25d;
        /// <summary>
        /// Default aspect ratio.
        /// </summary>
        public const AspectRatio DefaultAspectRatio = AspectRatio.Standard;
    }
}
