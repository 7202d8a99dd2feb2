using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DraviDor.ReactiveModel
{
    /// <summary>
    /// A change to a set: the items added and the items removed. Both inputs are copied at once,
    /// so a live collection may change afterwards; null means none.
    /// </summary>
    public class SetDelta
    {
        public List<object> AddedItems { get; private set; }
        public List<object> RemovedItems { get; private set; }

        public SetDelta(IEnumerable addedItems, IEnumerable removedItems)
        {
            AddedItems = addedItems == null ? new List<object>() : addedItems.Cast<object>().ToList();
            RemovedItems = removedItems == null ? new List<object>() : removedItems.Cast<object>().ToList();
        }

        public SetDelta Where(Func<object, bool> predicate)
        {
            return new SetDelta(AddedItems.Where(predicate), RemovedItems.Where(predicate));
        }

        public static SetDelta SingleAdded(object item)
        {
            return new SetDelta(new[] { item }, null);
        }

        public static SetDelta SingleRemoved(object item)
        {
            return new SetDelta(null, new[] { item });
        }

        public static SetDelta Union(SetDelta a, SetDelta b)
        {
            return new SetDelta(a.AddedItems.Concat(b.AddedItems), a.RemovedItems.Concat(b.RemovedItems));
        }
    }
}
