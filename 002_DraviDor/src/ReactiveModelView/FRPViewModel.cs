/*
 * A dynamic view model for WPF binding: the view reads and writes properties by name, and the
 * caller wires each name to an Rx stream. Output streams store their latest value and raise
 * PropertyChanged. Values the view assigns are forwarded into subjects returned by RegisterInput.
 * Commands, collections and nested view models sit in their own tables and are resolved by
 * TryGetMember. Dispose releases the collected subscriptions, resets stored values and disposes
 * the values and collections it owns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DraviDor.ReactiveModel;
using GongSolutions.Wpf.DragDrop;
using Relational2;

namespace DraviDor.ReactiveModelView
{
    public class FRPViewModel : DynamicObject, INotifyPropertyChanged, IDisposable, IDragSource
    {
        public string ViewName { get; set; }
        /// <summary>
        /// DragType and DragId are set only by the constructor, and this class never reads them.
        /// The parameterless constructor uses -1 and null.
        /// </summary>
        public int DragType { get; private set; }
        public object DragId { get; private set; }
        public FRPViewModel()
            : this(-1, null)
        {
        }

        /// <summary>
        /// Each property name lives in one of these tables. TryGetMember checks them in the order
        /// values, commands, collections, views, so a name registered in two tables resolves to the
        /// first one.
        /// </summary>
        private Dictionary<string, object> currentValues = new Dictionary<string, object>();
        private Dictionary<string, Action<object>> userInputStreams = new Dictionary<string, Action<object>>();
        private Dictionary<string, object> collections = new Dictionary<string, object>();
        private Dictionary<string, ICommand> commands = new Dictionary<string, ICommand>();
        private Dictionary<string, ViewItem> views = new Dictionary<string, ViewItem>();
        /// <summary>
        /// Names of values registered with disposeOldItems. Dispose disposes only the values listed
        /// here.
        /// </summary>
        private HashSet<string> disposableValues = new HashSet<string>();
        private CompositeDisposable disposables = new CompositeDisposable();

        public FRPViewModel(int dragType, object dragId)
        {
            DragType = dragType;
            DragId = dragId;
        }

        public StartDragHandler StartDragHandler { get; set; }
        public void StartDrag(DragInfo dragInfo)
        {
            // If there is no handler, or the handler returns null, the drag is refused with
            // DragDropEffects.None. Otherwise the handler's result supplies both the effect and
            // the payload.
            if (StartDragHandler == null)
            {
                dragInfo.Effects = System.Windows.DragDropEffects.None;
                return;
            }

            var result = StartDragHandler(dragInfo.SourceItem);
            if (result == null)
            {
                dragInfo.Effects = System.Windows.DragDropEffects.None;
                return;
            }
            else
            {
                dragInfo.Effects = result.Effect;
                dragInfo.Data = result.DragData;
            }
        }

        public void AddToDisposeList(IDisposable item)
        {
            disposables.Add(item);
        }

        public void Dispose()
        {
            // Subscriptions end first, so no output stream can write into currentValues while the
            // loop below resets it.
            disposables.Dispose();

            foreach (var view in  views.Values)
            {
                view.Dispose();
            }
            views.Clear();

            // ToList copies the entries because the loop assigns into currentValues, and
            // enumerating the dictionary directly while assigning into it can throw.
            foreach (var kpv in currentValues.ToList())
            {
                // just null it, since we can't know if we own it
                if (kpv.Value != null)
                {
                    // The value is reset to the default of its runtime type: a boxed int 5 becomes
                    // 0, and a string becomes null. Raising PropertyChanged lets bindings let go
                    // of the old value before it is disposed below.
                    currentValues[kpv.Key] = GetDefault(kpv.Value.GetType());
                    OnPropertyChanged(kpv.Key);
                }
                if (disposableValues.Contains(kpv.Key) && kpv.Value is IDisposable)
                {
                    ((IDisposable)kpv.Value).Dispose();
                }
            }
            disposableValues.Clear();
            currentValues.Clear();

            foreach (var kpv in collections)
            {
                if (kpv.Value is IDisposable)
                {
                    ((IDisposable)kpv.Value).Dispose();
                }
            }
            collections.Clear();
        }

        public IObservable<SetDelta> RegisterSet(string propertyName, IObservable<SetDelta> toUI)
        {
            var pipe = new FRPCollectionPipe();
            // The subscription is held in disposables. collections.Add throws ArgumentException if
            // the name is already in collections.
            disposables.Add(toUI.Subscribe(pipe.toUI));
            collections.Add(propertyName, pipe);
            return pipe.fromUI;
        }
        public void RegisterConstant(string propertyName, object value)
        {
            currentValues[propertyName] = value;
            OnPropertyChanged(propertyName);
        }
        // output only streams
        public void RegisterOutputView(string propertyName, IObservable<FRPViewModel> values)
        {
            // The callback raises PropertyChanged for this name. views.Add rejects a duplicate
            // name with ArgumentException.
            var item = new ViewItem(values, () => { OnPropertyChanged(propertyName); });

            views.Add(propertyName, item);
        }
        // inputs/output streams - but not collections
        public void RegisterOutput<T>(string propertyName, IObservable<T> values)
        {
            RegisterOutput<T>(propertyName, values, false);
        }
        // output of a one-column relation: its first cell, now and on each change
        public void RegisterOutput<T>(string propertyName, Relation values)
        {
            // The relation's own change payload is discarded; each notification re-reads
            // FirstCellOrDefault<T> and pushes that value.
            RegisterOutput<T>(propertyName, Observable.Create<T>(observer =>
                values.Subscribe(change => observer.OnNext(values.FirstCellOrDefault<T>()))));
        }
        // inputs/output streams - but not collections
        public void RegisterOutput<T>(string propertyName, IObservable<T> values, bool disposeOldItems)
        {
            // Seeding default(T) makes the name readable through TryGetMember before the first
            // value arrives, for example 0 for int or null for string. No PropertyChanged is
            // raised here.
            currentValues[propertyName] = GetDefault(typeof(T));
            disposables.Add(values.Subscribe(x =>
                {
                    var oldValue = currentValues[propertyName];

                    currentValues[propertyName] = x;
                    OnPropertyChanged(propertyName);

                    // Disposal comes after PropertyChanged, so listeners move to the new value
                    // before the old one is disposed.
                    if (disposeOldItems && (oldValue is IDisposable))
                    {
                        ((IDisposable)oldValue).Dispose();
                    }
                }));

            if (disposeOldItems)
            {
                // Marking the name lets Dispose also dispose the last stored value, which no later
                // emission will replace.
                this.disposableValues.Add(propertyName);
            }
        }

        // input stream
        public IObservable<T> RegisterInput<T>(string propertyName)
        {
            var stream = new Subject<T>();

            // A later registration under the same name replaces this forwarder, and the earlier
            // subject then receives no more input. The cast (T)arg throws InvalidCastException
            // when the view assigns a value of another type; unboxing null to a value type throws
            // NullReferenceException.
            userInputStreams[propertyName] = (arg) =>
                {
                    stream.OnNext((T)arg);
                };

            return stream;
        }

        public IObservable<object> RegisterCommand(string propertyName)
        {
            var command = new FRPCommand();
            // Dictionary.Add means registering the same command name twice throws
            // ArgumentException.
            commands.Add(propertyName, command);
            return command.OnExecute;
        }

        public IObservable<object> RegisterCommand(string propertyName, IObservable<bool> canExecute)
        {
            var command = new FRPCommand(canExecute);
            commands.Add(propertyName, command);
            return command.OnExecute;
        }

        public void RegisterReadOnlyCollection<T>(string propertyName, IObservable<CollectionChange<T>> changes)
        {
            // Assigning through the indexer replaces any collection already held under this name.
            collections[propertyName] = new FRPReadOnlyCollection<T>(changes);
        }

        public void RegisterReadOnlyCollection<T>(string propertyName, FRPReadOnlyCollection<T> collection)
        {
            collections[propertyName] = collection;
        }

        public IObservable<NotifyCollectionChangedEventArgs> RegisterReadWriteCollection(string propertyName, IObservable<NotifyCollectionChangedEventArgs> changes)
        {
            var wrapper = new FRPReadWriteCollection(changes);
            collections[propertyName] = wrapper;
            // The caller receives the view's edit requests here. It must feed the resulting
            // changes back through changes before the list itself changes.
            return wrapper.ExternalChanges;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (currentValues.ContainsKey(binder.Name))
            {
                result = currentValues[binder.Name];
                return true;
            }
            else if (commands.ContainsKey(binder.Name))
            {
                result = commands[binder.Name];
                return true;
            }
            else if (collections.ContainsKey(binder.Name))
            {
                result = collections[binder.Name];
                return true;
            }
            else if (views.ContainsKey(binder.Name))
            {
                // For a nested view, the current view model is read from ViewItem.Value on every
                // access.
                result = views[binder.Name].Value;
                return true;
            }
            else
            {
                // Returning false lets the dynamic binder treat the member as missing.
                result = null;
                return false;
            }
        }

        private static object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                // Value type - returns an instance of the type.
                return Activator.CreateInstance(type);
            }
            // Reference type - returns null.
            return null;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Only names registered with RegisterInput are writable. Outputs, commands and
            // collections reject assignment by returning false.
            if (!userInputStreams.ContainsKey(binder.Name))
            {
                return false;
            }

            userInputStreams[binder.Name](value);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

    }
}
