namespace DraviDor.Model
{
    /// <summary>
    /// Capacity and sizing configuration for various memory caches.
    /// </summary>
    public static class CacheSettings
    {
        /// <summary>
        /// Number of bytes to use for the image cache in the drawing renderer.
        /// </summary>
        public const long DrawingRendererImageCacheCapacity = 2 << 26; // 128 MB.

        /// <summary>
        /// Number of bytes to allow the app-wide bitmap pool to resize to (if exceeded, content is disposed to stay within this limit).
        /// </summary>
        public const long AppBitmapPoolCapacity = 50L * 1024 * 1024; // 50 MB.

        /// <summary>
        /// Number of bytes to allow the render target pool to resize to (if exceeded, content is disposed to stay within this limit).
        /// </summary>
        public const long RenderTargetPoolCapacity = 10L * 1024 * 1024; // 10 MB.

        /// <summary>
        /// Number of bytes to allow the bitmap pool to resize to (if exceeded, content is disposed to stay within this limit).
        /// </summary>
        public const long BitmapPoolCapacity = 10L * 1024 * 1024; // 10 MB.

    }
}
