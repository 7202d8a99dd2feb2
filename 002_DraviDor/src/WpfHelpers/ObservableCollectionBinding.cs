/*
 * Keeps a WPF ItemCollection in step with an ObservableCollection through a mapping function. Bind
 * first fills the target from the source. It then passes each change reported by
 * CollectionObserver.Watch, for the given lifetime, into the switch, which edits the target at the
 * same indexes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading;
using System.Windows.Controls;

namespace DraviDor.WpfHelpers
{
    /// <summary>
    /// Keeps an ItemCollection in step with an ObservableCollection for as long as the lifetime
    /// lasts, holding one mapped item per source item in the same order.
    /// </summary>
    public static class ObservableCollectionBinding
    {
        public static void Bind<TS, TT>(CancellationToken lifetime, ObservableCollection<TS> source, ItemCollection target, Func<TS, TT> map)
        {
            Action refill = () =>
            {
                target.Clear();
                foreach (var item in source)
                {
                    target.Add(map(item));
                }
            };

            // The initial fill lines the target up with the source, so the indexes carried by
            // later change events point at the matching mapped items.
            refill();

            CollectionObserver.Watch(source, lifetime, args =>
            {
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < args.NewItems.Count; i++)
                        {
                            // Inserting item i at start + i keeps a multi-item add in source
                            // order.
                            target.Insert(args.NewStartingIndex + i, map((TS)args.NewItems[i]));
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        for (int i = 0; i < args.OldItems.Count; i++)
                        {
                            // Each removal shifts the following items down, so removing at one
                            // fixed index covers the whole range: two items at index 3 are old
                            // positions 3 and 4.
                            target.RemoveAt(args.OldStartingIndex);
                        }
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        target[args.NewStartingIndex] = map((TS)args.NewItems[0]);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // The mapped item itself is moved, so it is not built again.
                        var moved = target[args.OldStartingIndex];
                        target.RemoveAt(args.OldStartingIndex);
                        target.Insert(args.NewStartingIndex, moved);
                        break;
                    default:
                        // Reset and any other action carry no usable indexes, so the target is
                        // rebuilt from the source.
                        refill();
                        break;
                }
            });
        }
    }
}
