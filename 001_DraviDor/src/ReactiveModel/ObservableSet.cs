/*
 * Keeps an unordered set and broadcasts each change as a SetDelta. Deltas pushed into ChangesIn
 * are applied to the set and then forwarded on ChangesOut, while Add, Remove and Clear edit the
 * set directly and publish their own delta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace DraviDor.ReactiveModel
{
    public class ObservableSet<T> : IEnumerable<T>
    {
        private HashSet<T> items = new HashSet<T>();
        private Subject<SetDelta> changesOut = new Subject<SetDelta>();
        public IObservable<SetDelta> ChangesOut { get { return changesOut; } }

        private Subject<SetDelta> changesIn = new Subject<SetDelta>();
        public IObserver<SetDelta> ChangesIn { get { return changesIn; } }

        public int Count { get { return items.Count; } }

        public ObservableSet()
        {
            changesIn.Subscribe(delta =>
                {
                    // Removals run before additions, so an item listed in both stays in the set.
                    // For example, replacing {a,b} with [b,c] removes a and b, then adds b and c,
                    // leaving {b,c}.
                    foreach (T removedItem in delta.RemovedItems)
                        items.Remove(removedItem);
                    foreach (T addedItem in delta.AddedItems)
                        items.Add(addedItem);
                    changesOut.OnNext(delta);
                });
        }

        public void ReplaceWith(IEnumerable<T> newItems)
        {
            // Goes through ChangesIn rather than editing the set, so the delta is applied and
            // published by the handler set up in the constructor.
            ChangesIn.OnNext(new SetDelta(newItems.ToList(), this.items.ToList()));
        }

        public void Clear()
        {
            var delta = new SetDelta(new List<object>(), this.items);
            items.Clear();
            changesOut.OnNext(delta);
        }

        public void Add(T item)
        {
            items.Add(item);
            // A delta is published even when the item was already present, so subscribers see one
            // delta per call.
            changesOut.OnNext(SetDelta.SingleAdded(item));
        }

        public void Remove(T item)
        {
            items.Remove(item);
            changesOut.OnNext(SetDelta.SingleRemoved(item));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
