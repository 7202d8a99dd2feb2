using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DraviDor.ReactiveModel;

namespace DraviDor.ReactiveModelView {

    public static class Selection {
        /// <summary>
        /// Setting this on a ListBox ties its selection to the pipe in both directions. Clearing it
        /// or replacing it detaches the previous pipe.
        /// </summary>
        public static readonly DependencyProperty PipeProperty = DependencyProperty.RegisterAttached("Pipe", typeof(ISelectionPipe), typeof(Selection), new FrameworkPropertyMetadata(PipePropertyChanged));

        public static void SetPipe(ListBox obj, ISelectionPipe value) {
            obj.SetValue(PipeProperty, value);
        }

        public static ISelectionPipe GetPipe(ListBox obj) {
            return (ISelectionPipe)obj.GetValue(PipeProperty);
        }

        private static void PipePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            // Add and remove instances from the dictionary based on whether the pipe
            // property is assigned with a valid value. Disposes of any existing instances
            // when the pipe property changes.
            var listBox = d as ListBox;
            if (listBox != null) {
                // The earlier instance is disposed first, so a ListBox never feeds two pipes at
                // once.
                IDisposable instance;
                if (instances.TryGetValue(listBox, out instance)) {
                    instance.Dispose();
                    instances.Remove(listBox);
                }
                // A null value, or one that is not a pipe, only detaches.
                if (e.NewValue != null && e.NewValue is ISelectionPipe) {
                    var pipe = (ISelectionPipe)e.NewValue;
                    instances.Add(listBox, new SelectionPropertyInstance(listBox, pipe));
                }
            }
        }

        // Table of the pipes attached through this mechanism, for the sake of disposal. It holds
        // the ListBoxes weakly, so a closed window's ListBox is not kept alive by it.
        private static ConditionalWeakTable<Control, IDisposable> instances = new ConditionalWeakTable<Control, IDisposable>();
    }

    /// <summary>
    /// Instance attached to a ListBox through a Pipe property to mediate
    /// selection state between a ListBox and a data model library.
    /// </summary>
    internal class SelectionPropertyInstance : IDisposable {
        private ListBox listBox;
        private ISelectionPipe pipe;
        private IDisposable listener;

        public SelectionPropertyInstance(ListBox listBox, ISelectionPipe pipe) {
            this.listBox = listBox;
            this.pipe = pipe;

            // A selection made before attaching raises no SelectionChanged event, so it is pushed
            // to the model once here before listening starts.
            if (listBox.SelectedItems.Count > 0) {
                pipe.FromUI.OnNext(new SetDelta(listBox.SelectedItems, new List<object>()));
            }

            StartListeningToUI();
            listener = pipe.ToUI.Subscribe(x => {
                // The UI handler is detached while model changes are applied. Otherwise these
                // edits would be echoed back through FromUI as user changes.
                StopListeningToUI();

                // For single-selection, we unselect only if the removed items
                // included the currently selected item.
                // We select the earliest add if there was no selection.
                if (listBox.SelectionMode == SelectionMode.Single) {
                    if (x.RemovedItems.Contains(listBox.SelectedItem)) {
                        listBox.SelectedItem = null;
                    }
                    // Only the first added item can be taken in single mode. It is applied only
                    // when nothing is left selected.
                    if (x.AddedItems.Count > 0 && listBox.SelectedItem == null) {
                        listBox.SelectedItem = x.AddedItems.First();
                    }
                }
                else {
                    foreach (var item in x.RemovedItems) {
                        // The Contains checks make removes and adds no-ops for items already in
                        // the wanted state.
                        if (listBox.SelectedItems.Contains(item)) {
                            listBox.SelectedItems.Remove(item);
                        }
                    }
                    foreach (var item in x.AddedItems) {
                        if (!listBox.SelectedItems.Contains(item)) {
                            listBox.SelectedItems.Add(item);
                        }
                    }
                }

                StartListeningToUI();
            });
        }

        private void StartListeningToUI() {
            listBox.SelectionChanged += listBox_SelectionChanged;
        }

        private void StopListeningToUI() {
            listBox.SelectionChanged -= listBox_SelectionChanged;
        }

        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            pipe.FromUI.OnNext(new SetDelta(e.AddedItems, e.RemovedItems));
        }

        /// <summary>
        /// Both directions are detached. The ListBox keeps whatever selection it currently shows.
        /// </summary>
        public void Dispose() {
            StopListeningToUI();
            listener.Dispose();
        }
    }
}
