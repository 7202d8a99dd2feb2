namespace DraviDor.Rendering {
    using System.Drawing;
    using DraviDor.Model;
    using DraviDor.Utility;
    /// <summary>
    /// A service that may provide a bitmap image of a given frame at a given quality.
    /// </summary>
    public interface IFrameProvider {
        /// <summary>
        /// Get a frame or nothing.
        /// </summary>
        /// <param name="project">Project that owns frame.</param>
        /// <param name="frame">Frame to retrieve.</param>
        /// <param name="quality">Quality of frame to retrieve.</param>
        /// <returns>The rendered frame or nothing.</returns>
        Option<ResourceRef<Bitmap>> GetFrame(Project project, Frame frame, FrameQuality quality);
    }
}
