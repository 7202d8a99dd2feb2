using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DraviDor.Rendering
{
    /// <summary>
    /// A pool of reusable items made per key. Alloc hands out an idle item with an equal key or
    /// creates one; Free gives it back. Idle items are kept least recently freed first, and while
    /// their total size is above the capacity the oldest are dropped (and disposed). Safe to use
    /// from several threads.
    /// </summary>
    public class LRUPool<TKey, TItem>
    {
        private class Entry
        {
            public TKey Key;
            public TItem Item;
            public long Size;
        }

        /// <summary>
        /// Items are told apart by identity, never by their own Equals.
        /// </summary>
        private class SameItem : IEqualityComparer<TItem>
        {
            public bool Equals(TItem x, TItem y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(TItem item)
            {
                return RuntimeHelpers.GetHashCode(item);
            }
        }

        private readonly long capacity;
        private readonly Func<TKey, TItem> create;
        private readonly Func<TKey, long> size;
        private readonly object sync = new object();
        private readonly LinkedList<Entry> idle = new LinkedList<Entry>();
        private readonly Dictionary<TItem, Entry> inUse = new Dictionary<TItem, Entry>(new SameItem());
        private long idleBytes;

        public LRUPool(long capacity, Func<TKey, TItem> create, Func<TKey, long> size)
        {
            this.capacity = capacity;
            this.create = create;
            this.size = size;
        }

        /// <summary>
        /// A reused item keeps whatever it held when it was freed.
        /// </summary>
        public TItem Alloc(TKey key)
        {
            var keys = EqualityComparer<TKey>.Default;
            lock (sync)
            {
                // Newest first, so the items freed most recently are reused first.
                for (var node = idle.Last; node != null; node = node.Previous)
                {
                    if (keys.Equals(node.Value.Key, key))
                    {
                        idle.Remove(node);
                        idleBytes -= node.Value.Size;
                        inUse.Add(node.Value.Item, node.Value);
                        return node.Value.Item;
                    }
                }
            }

            // Created outside the lock; creating may be slow.
            var entry = new Entry { Key = key, Item = create(key), Size = size(key) };
            lock (sync)
            {
                inUse.Add(entry.Item, entry);
            }
            return entry.Item;
        }

        /// <summary>
        /// Only items handed out by Alloc and not yet freed are accepted.
        /// </summary>
        public void Free(TItem item)
        {
            var evicted = new List<TItem>();
            lock (sync)
            {
                Entry entry;
                if (!inUse.TryGetValue(item, out entry))
                    throw new ArgumentException("The item was not allocated from this pool or was already freed.", "item");

                inUse.Remove(item);
                idle.AddLast(entry);
                idleBytes += entry.Size;

                while (idleBytes > capacity && idle.First != null)
                {
                    var oldest = idle.First.Value;
                    idle.RemoveFirst();
                    idleBytes -= oldest.Size;
                    evicted.Add(oldest.Item);
                }
            }

            foreach (var old in evicted)
            {
                var disposable = old as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
        }
    }

    /// <summary>
    /// Pool key for buffers of one pixel size.
    /// </summary>
    public struct BufferSizeKey : IEquatable<BufferSizeKey>
    {
        public BufferSizeKey(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public bool Equals(BufferSizeKey other)
        {
            return Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is BufferSizeKey && Equals((BufferSizeKey)obj);
        }

        public override int GetHashCode()
        {
            return Width * 397 ^ Height;
        }
    }
}
