namespace DraviDor.Model
{
    using System;
    /// <summary>
    /// Delegate to create or retrieve the value for a cache key.
    /// </summary>
    /// <typeparam name="K">Cache key type.</typeparam>
    /// <typeparam name="V">Cache value type.</typeparam>
    /// <param name="key">Key of value to create.</param>
    /// <returns>Cached or created value.</returns>
    public delegate V FillCacheDelegate<K, V>(K key);
    /// <summary>
    /// Delegate to compute the computation or retrieval cost of a cached item. Used for cache size calculations.
    /// </summary>
    /// <typeparam name="K">Cache key type.</typeparam>
    /// <typeparam name="V">Cache value type.</typeparam>
    /// <param name="key">Key of cached or soon-to-be-cached item.</param>
    /// <param name="value">Cached or soon-to-by-cached item.</param>
    /// <returns>Cost of item.</returns>
    public delegate long ItemCostDelegate<K, V>(K key, V value);
}
