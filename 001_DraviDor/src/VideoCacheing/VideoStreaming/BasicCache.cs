using System;
using System.Collections.Generic;

namespace DraviDor.VideoCacheing.VideoStreaming
{
    /// <summary>
    /// Creates each value on its first request and keeps it until Flush, which disposes it.
    /// </summary>
    public class BasicCache<TKey, TValue>
    {
        private readonly Func<TKey, TValue> factory;
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        public BasicCache(Func<TKey, TValue> factory)
        {
            this.factory = factory;
        }

        public TValue Get(TKey key)
        {
            lock (values)
            {
                TValue value;
                if (!values.TryGetValue(key, out value))
                {
                    value = factory(key);
                    values.Add(key, value);
                }
                return value;
            }
        }

        public void Flush()
        {
            lock (values)
            {
                foreach (var value in values.Values)
                {
                    var disposable = value as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                values.Clear();
            }
        }
    }
}
