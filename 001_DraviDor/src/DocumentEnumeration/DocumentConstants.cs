namespace DraviDor.DocumentEnumeration
{
    /// <summary>
    /// Misc constants.
    /// </summary>
    public static class DocumentConstants
    {
        /// <summary>
        /// Project folder extension.
        /// </summary>
        public const string ProjectFolderExtension = ".dravidor";
        /// <summary>
        /// Name of preview file.
        /// </summary>
        public const string PreviewFilename = "preview.xml";
        /// <summary>
        /// Number of preview frames to show on an opened project.
        /// </summary>
        public const int NumPreviewFrames = 4;
        /// <summary>
        /// Template for preview image filenames.
        /// </summary>
        public const string PreviewImageTemplate = "preview{0}.jpg";
    }
}
