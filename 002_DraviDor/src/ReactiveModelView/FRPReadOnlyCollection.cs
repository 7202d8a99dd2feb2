/*
 * Keeps a list in step with a stream of add, remove and change events and raises CollectionChanged
 * for each event it applies, so WPF bindings can watch a collection that only the stream alters.
 * The constructor's subscription matches each event by its runtime type. The list is the only
 * state, and every IList mutator throws. After Dispose ends the subscription, the list stays
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Windows;



namespace DraviDor.ReactiveModelView
{
    public class FRPReadOnlyCollection<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, INotifyCollectionChanged, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        List<T> items = new List<T>();
        IDisposable subscription;

        /// <summary>
        /// The subscription starts at once, so events that arrive before any handler attaches still
        /// update the list, but their notifications reach no one.
        /// </summary>
        public FRPReadOnlyCollection(IObservable<DraviDor.ReactiveModel.CollectionChange<T>> changes)
        {
            subscription = changes.Subscribe(
                (e) =>
                {
                    if (e is DraviDor.ReactiveModel.ItemAdded<T>)
                    {
                        var add = (DraviDor.ReactiveModel.ItemAdded<T>)e;
                        // An insert is applied only when Index is at most Count: with 3 items,
                        // Index 3 appends and Index 5 is dropped with no notification.
                        if (add.Index <= items.Count)
                        {
                            items.Insert(add.Index, add.Item);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, add.Item, add.Index));
                        }
                    }
                    else if (e is DraviDor.ReactiveModel.ItemRemoved<T>)
                    {
                        var remove = (DraviDor.ReactiveModel.ItemRemoved<T>)e;
                        // A remove needs Index below Count, and the old item is read before
                        // RemoveAt so the Remove notification can carry it.
                        if (items.Count > remove.Index)
                        {
                            T removedValue = items[remove.Index];
                            items.RemoveAt(remove.Index);
                            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedValue, remove.Index));
                        }
                    }
                    else if (e is DraviDor.ReactiveModel.ItemChanged<T>)
                    {
                        var replace = (DraviDor.ReactiveModel.ItemChanged<T>)e;
                        // The old value is captured before it is overwritten, so the Replace
                        // notification can report both values at the same index.
                        T oldValue = items[replace.Index];
                        items[replace.Index] = replace.NewValue;
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, replace.NewValue, oldValue, replace.Index));
                    }
                });
        }

        bool disposed = false;

        /// <summary>
        /// Ends the subscription to the changes, disposes the IDisposable items and empties the list
        /// without raising CollectionChanged. Later calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
                return;

            disposed = true;
            subscription.Dispose();

            foreach (T item in items)
                if (item is IDisposable)
                    ((IDisposable)item).Dispose();

            items.Clear();
        }

        /// <summary>
        /// The event is raised only when at least one handler is attached; otherwise the list
        /// changes silently.
        /// </summary>
        void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, args);
        }

        #region ICollection<T> Members

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        /// <summary>
        /// Every mutating member below throws InvalidOperationException, because the change stream
        /// is the only way to alter the items, and IsReadOnly reports true to match.
        /// </summary>
        public void Insert(int index, T item)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public void RemoveAt(int index)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public T this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                throw new InvalidOperationException("Collection is read only");
            }
        }

        public void Add(T item)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public void Clear()
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(T item)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        #endregion
        #region IEnumerable<T> Members

        /// <summary>
        /// Both enumerators come straight from the inner List, so a change arriving from the stream
        /// during enumeration makes the enumerator throw on its next step.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        #endregion
    }
}
