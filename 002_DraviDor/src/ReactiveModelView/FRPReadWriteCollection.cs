/*
 * A bindable list whose contents change only through the changes stream given to its constructor.
 * Writes made through the IList members (Add, Insert, Remove, RemoveAt, Clear and the indexer
 * setter) do not touch the list. They are published as change requests on ExternalChanges, and the
 * list follows only when a matching event comes back on the changes stream. Changes actually
 * applied are reported through CollectionChanged, so a WPF binding always sees the list as it
 * currently stands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace DraviDor.ReactiveModelView
{
    public class FRPReadWriteCollection : IList<object>, IList, INotifyCollectionChanged, IDisposable
    {
        private List<object> items = new List<object>();
        /// <summary>
        /// Handle returned by subscribing to the changes stream; once it is disposed, later events
        /// no longer alter items.
        /// </summary>
        private IDisposable subscription;

        private Subject<NotifyCollectionChangedEventArgs> externalChanges = new Subject<NotifyCollectionChangedEventArgs>();
        public IObservable<NotifyCollectionChangedEventArgs> ExternalChanges
        {
            get { return externalChanges; }
        }
        public object this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                var oldValue = items[index];
                // Publishes a Replace request without changing the list. The constructor's handler
                // acts only on Add and Remove, so the stored item stays unless the source answers
                // with those actions.
                externalChanges.OnNext (new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Replace, value, oldValue, index));
            }
        }


        public FRPReadWriteCollection(IObservable<NotifyCollectionChangedEventArgs> changes)
        {
            subscription = changes.Subscribe(args =>
                {
                    if (args.Action == NotifyCollectionChangedAction.Add)
                    {
                        // NewItems is a non-generic IList, so it is copied into a List<object> for
                        // InsertRange and for the outgoing event.
                        var newItems = new List<object>();
                        foreach (var newItem in args.NewItems)
                        {
                            newItems.Add(newItem);
                        }

                        // A negative starting index, which the event args carry when no position
                        // was given, becomes 0, and an index past the end becomes Count. For
                        // example, with 3 items, a NewStartingIndex of 7 inserts at 3.
                        var newIndex = args.NewStartingIndex;
                        if (newIndex < 0)
                        {
                            newIndex = 0;
                        }
                        if (newIndex > items.Count)
                        {
                            newIndex = items.Count;
                        }
                        items.InsertRange(newIndex, newItems);

                        // The event reports the position the items were actually inserted at.
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems, newIndex));
                    }
                    else if (args.Action == NotifyCollectionChangedAction.Remove)
                    {
                        // Items are found by equality, not by OldStartingIndex. Each removal
                        // raises its own single-item event carrying the index the item had at that
                        // moment, so removing several items, as Clear does, gives one event per
                        // item. Items not in the list are skipped.
                        foreach (var oldItem in args.OldItems)
                        {
                            int formerIndex = items.IndexOf(oldItem);
                            if (formerIndex < 0)
                            {
                                continue;
                            }
                            items.RemoveAt(formerIndex);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, formerIndex));
                        }
                    }
                });
        }

        /// <summary>
        /// Ends the subscription to the changes stream.
        /// </summary>
        public void Dispose()
        {
            subscription.Dispose();
        }

        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        
        public bool IsFixedSize { get { return false; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;


        public int IndexOf(object item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, object item)
        {
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void RemoveAt(int index)
        {
            if (index >= 0 && index < items.Count)
            {
                // An out-of-range index publishes nothing. Otherwise the request carries the
                // current item, because the handler finds items by equality.
                externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items[index], index));
            }
        }

        public void Add(object item)
        {
            // Appending is requested at index Count, which is the end of the list as it is at the
            // moment of the call.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, items.Count));
        }

        public void Clear()
        {
            // ToList snapshots the items, so the request lists every current item even while the
            // handler later removes them one at a time.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items.ToList()));
        }

        public bool Contains(object item)
        {
            return items.Contains(item);
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public bool Remove(object item)
        {
            // The result is true in every case, including when the item is absent. In that case
            // the request carries index -1, and the handler skips the item.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, items.IndexOf(item)));
            return true;
        }

        public IEnumerator<object> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }


        int System.Collections.IList.Add(object value)
        {
            Add(value);
            // Returns Count as read right after publishing. That count includes the new item only
            // if the changes stream applied it synchronously.
            return items.Count;
        }

        void System.Collections.IList.Remove(object value)
        {
            Remove(value);     
        }

        public void CopyTo(Array array, int index)
        {
            // ToArray copies the items into an object[] first, so the non-generic Array overload
            // of CopyTo can be used.
            items.ToArray().CopyTo(array, index);
        }
    }
}
