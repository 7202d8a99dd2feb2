namespace DraviDor.DocumentEnumeration
{
    /// <summary>
    /// Result of validting a folder name.
    /// </summary>
    public enum FolderNameStatus
    {
        /// <summary>
        /// Valid and unused.
        /// </summary>
        ValidAndUnused,
        /// <summary>
        /// Invalid name.
        /// </summary>
        Invalid,
        /// <summary>
        /// Valid, but used.
        /// </summary>
        Used,
    }
}
