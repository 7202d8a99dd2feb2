/*
 * Describes edits to an index-ordered collection as records: an item added or removed at a
 * position, or the value at a position replaced. Transform maps a stream of these records to
 * another element type, keeping each record's kind and index.
 */
using System;
using System.Linq;
using System.Reactive.Linq;

namespace DraviDor.ReactiveModel
{
    /// <summary>
    /// Carries no data; code tells the kinds apart by type tests, as Transform does.
    /// </summary>
    public abstract class CollectionChange<T>
    {
    }

    public class ItemAdded<T> : CollectionChange<T>
    {
        public T Item { get; private set; }
        public int Index { get; private set; }

        public ItemAdded(T item, int index)
            : base()
        {
            this.Item = item;
            this.Index = index;
        }
    }

    public class ItemRemoved<T> : CollectionChange<T>
    {
        public T Item { get; private set; }
        public int Index { get; private set; }

        public ItemRemoved(T item, int index)
            : base()
        {
            this.Item = item;
            this.Index = index;
        }
    }

    /// <summary>
    /// Holds only the replacement value, so the value previously at Index cannot be recovered from
    /// the record.
    /// </summary>
    public class ItemChanged<T> : CollectionChange<T>
    {
        public T NewValue { get; private set; }
        public int Index { get; private set; }

        public ItemChanged(T newValue, int index)
            : base()
        {
            this.NewValue = newValue;
            this.Index = index;
        }
    }

    public static class CollectionChangeExtensions
    {
        /// <summary>
        /// The function runs once per record per subscription, removals included: ItemRemoved("x",
        /// 2) mapped with ToUpper becomes ItemRemoved("X", 2).
        /// </summary>
        public static IObservable<CollectionChange<TResult>> Transform<TSource, TResult>
            (this IObservable<CollectionChange<TSource>> source, 
             Func<TSource, TResult> transformElement)
        {
            // A record of any other subclass throws inside the selector, and Rx's Select passes
            // that exception on as OnError, which ends the stream.
            return source.Select(e =>
                {
                    if (e is ItemAdded<TSource>)
                    {
                        var added = (ItemAdded<TSource>)e;
                        // Each branch casts to the base type so that all branches of the lambda
                        // return one type.
                        return (CollectionChange<TResult>)new ItemAdded<TResult>(transformElement(added.Item), added.Index);
                    }
                    else if (e is ItemRemoved<TSource>)
                    {
                        var removed = (ItemRemoved<TSource>)e;
                        return (CollectionChange<TResult>)new ItemRemoved<TResult>(transformElement(removed.Item), removed.Index);
                    }
                    else if (e is ItemChanged<TSource>)
                    {
                        var changed = (ItemChanged<TSource>)e;
                        return (CollectionChange<TResult>)new ItemChanged<TResult>(transformElement(changed.NewValue), changed.Index);
                    }
                    else
                        throw new ArgumentException("Collection change is of unknown type");
            });
        }
    }
}
