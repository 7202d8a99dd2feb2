namespace DraviDor
{
    /// <summary>
    /// The status of an update query.
    /// </summary>
    public enum UpdateStatus
    {
        /// <summary>
        /// An error occurred.
        /// </summary>
        Error,
        /// <summary>
        /// An update is available.
        /// </summary>
        UpdateAvailable,
        /// <summary>
        /// This version is current.
        /// </summary>
        NoUpdate,
    }
}
