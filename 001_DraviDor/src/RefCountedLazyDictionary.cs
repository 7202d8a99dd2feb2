using System;
using System.Collections.Generic;

namespace DraviDor
{
    /// <summary>
    /// Creates a value on its first reference and disposes it when the last reference is released.
    /// </summary>
    public class RefCountedLazyDictionary<TKey, TValue>
    {
        private class Entry
        {
            public TValue Value;
            public IDisposable Release;
            public int Count;
        }

        private readonly Func<TKey, Tuple<TValue, IDisposable>> factory;
        private readonly Dictionary<TKey, Entry> entries = new Dictionary<TKey, Entry>();

        public RefCountedLazyDictionary(Func<TKey, Tuple<TValue, IDisposable>> factory)
        {
            this.factory = factory;
        }

        public TValue AllocRef(TKey key)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    var created = factory(key);
                    entry = new Entry { Value = created.Item1, Release = created.Item2 };
                    entries.Add(key, entry);
                }
                entry.Count++;
                return entry.Value;
            }
        }

        public void ReleaseRef(TKey key)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                    return;
                if (--entry.Count == 0)
                {
                    entries.Remove(key);
                    entry.Release.Dispose();
                }
            }
        }
    }
}
