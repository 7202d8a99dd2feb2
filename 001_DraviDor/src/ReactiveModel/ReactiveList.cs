/*
 * Wraps a List<T> and, after changing it, publishes an ItemChanged, ItemAdded or ItemRemoved event
 * with the item and its index on one shared Subject. Changes gives the current contents as
 * ItemAdded events merged with live events, while FutureChanges gives only live events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace DraviDor.ReactiveModel {
  public class ReactiveList<T> : IList<T> {
    private List<T> items = new List<T>();
    private Subject<CollectionChange<T>> changes =
      new Subject<CollectionChange<T>>();

    public T this[int index] {
      get {
        return items[index];
      }
      set {
        items[index] = value;
        changes.OnNext(new ItemChanged<T>(value, index));
      }
    }

    public int Count {
      get { return items.Count; }
    }

    public bool IsReadOnly {
      get { return false; }
    }

    public IObservable<CollectionChange<T>> Changes() {
      var initial = new List<CollectionChange<T>>();

      // The snapshot is taken when Changes is called, not at subscription. For example, [a, b]
      // yields Added(a,0) and Added(b,1).
      for (var i = 0; i < items.Count; i++) {
        initial.Add(new ItemAdded<T>(items[i], i));
      }

      return initial.ToObservable().Merge(changes);
    }

    public IObservable<CollectionChange<T>> FutureChanges() {
      return changes;
    }

    public void Add(T item) {
      items.Add(item);
      changes.OnNext(new ItemAdded<T>(item, items.Count - 1));
    }

    public bool Remove(T item) {
      // The index is read before removing. List.Remove drops the first match, which is the one
      // IndexOf finds.
      var index = items.IndexOf(item);
      var result = items.Remove(item);

      if (result) {
        changes.OnNext(new ItemRemoved<T>(item, index));
      }

      return result;
    }

    public void Insert(int index, T item) {
      items.Insert(index, item);

      changes.OnNext(new ItemAdded<T>(item, index));
    }

    public void RemoveAt(int index) {
      // An out-of-range index throws here, before the list changes or an event is sent.
      var old = items[index];
      items.RemoveAt(index);

      changes.OnNext(new ItemRemoved<T>(old, index));
    }

    public void Clear() {
      var old = items.ToList();
      items.Clear();

      // Indexes are sent from last to first, for example 2, 1, 0. Each stays valid when the
      // removals are applied in order.
      for (var i = old.Count - 1; i >= 0; i--) {
        changes.OnNext(new ItemRemoved<T>(old[i], i));
      }
    }

    public int IndexOf(T item) {
      return items.IndexOf(item);
    }

    public bool Contains(T item) {
      return items.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex) {
      items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator() {
      return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return items.GetEnumerator();
    }
  }
}
