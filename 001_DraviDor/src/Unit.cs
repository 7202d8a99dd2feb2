namespace DraviDor
{
    /// <summary>
    /// A type with a single value.
    /// </summary>
    public enum Unit
    {
        /// <summary>
        /// The only value.
        /// </summary>
        unit = 0,
    }
}
