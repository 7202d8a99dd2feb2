// Stands in for the attached properties and event wiring of the ItemsControl drag-and-drop library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Drag and drop on ItemsControls. A drag source starts a drag when the left button went
    /// down on one of its items, outside its input controls, and the pointer then moved past the system drag threshold; a
    /// drop target passes every drag-over and the drop to its IDropTarget and shows the adorner
    /// the handler asks for.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// The format under which a drag started here carries DragInfo.Data.
        /// </summary>
        private const string DataFormat = "ItemsControlDragData";

        private static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDragSourceChanged));

        private static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new UIPropertyMetadata(false, IsDropTargetChanged));

        private static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        private static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly IDragSource defaultDragHandler = new DefaultDragHandler();

        // Set at mouse-down over an item and cleared when the drag starts or the button is let go.
        private static DragInfo pendingDrag;
        private static DropTargetAdorner adorner;

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        /// <summary>
        /// True when the container's panel lays items out left to right, so halves and the
        /// insertion line go by X instead of Y.
        /// </summary>
        internal static bool IsHorizontalItem(DependencyObject container)
        {
            var parent = VisualTreeHelper.GetParent(container);
            if (parent is StackPanel)
            {
                return ((StackPanel)parent).Orientation == Orientation.Horizontal;
            }
            if (parent is VirtualizingStackPanel)
            {
                return ((VirtualizingStackPanel)parent).Orientation == Orientation.Horizontal;
            }
            if (parent is WrapPanel)
            {
                return ((WrapPanel)parent).Orientation == Orientation.Horizontal;
            }
            return false;
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;

            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element == null)
            {
                return;
            }

            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;

            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;

            var itemsControl = sender as ItemsControl;
            var element = e.OriginalSource as DependencyObject;
            // A double click or a press outside the items (scroll bars, empty space) starts no drag.
            if (itemsControl == null || element == null || e.ClickCount != 1)
            {
                return;
            }

            var container = ItemsControl.ContainerFromElement(itemsControl, element) as UIElement;
            if (container == null)
            {
                return;
            }

            // A press on a text box or other input control inside the item (selecting text with
            // the mouse, say) starts no drag.
            for (var part = element; part != null && part != container;
                part = part is Visual ? VisualTreeHelper.GetParent(part) : LogicalTreeHelper.GetParent(part))
            {
                if (part is TextBoxBase || part is PasswordBox || part is ComboBox)
                {
                    return;
                }
            }

            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
            {
                item = container;
            }

            pendingDrag = new DragInfo(item, e.GetPosition(itemsControl), e.GetPosition(container), itemsControl);
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var info = pendingDrag;
            if (info == null || info.VisualSource != sender)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                pendingDrag = null;
                return;
            }

            var position = e.GetPosition(info.VisualSource);
            if (Math.Abs(position.X - info.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - info.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            pendingDrag = null;

            var handler = (IDragSource)info.VisualSource.GetValue(DragHandlerProperty) ?? defaultDragHandler;
            handler.StartDrag(info);

            if (info.Effects != DragDropEffects.None && info.Data != null)
            {
                var data = new DataObject(DataFormat, info.Data);
                try
                {
                    System.Windows.DragDrop.DoDragDrop(info.VisualSource, data, info.Effects);
                }
                finally
                {
                    RemoveAdorner();
                }
                e.Handled = true;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            pendingDrag = null;
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var dropInfo = CreateDropInfo(target, e);

            var handler = (IDropTarget)target.GetValue(DropHandlerProperty);
            if (handler != null)
            {
                handler.DragOver(dropInfo);
            }

            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;

            if (e.Effects == DragDropEffects.None)
            {
                RemoveAdorner();
            }
            else
            {
                UpdateAdorner(target, dropInfo);
            }
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            // Leaving one of the target's own children also arrives here; the adorner goes only
            // when the pointer is outside the target.
            if (!new Rect(target.RenderSize).Contains(e.GetPosition(target)))
            {
                RemoveAdorner();
            }
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            var target = (UIElement)sender;
            var dropInfo = CreateDropInfo(target, e);
            RemoveAdorner();

            // The handler's own DragOver decides once more, so Drop never sees data it refuses.
            var handler = (IDropTarget)target.GetValue(DropHandlerProperty);
            if (handler != null)
            {
                handler.DragOver(dropInfo);
                if ((dropInfo.Effects & e.AllowedEffects) != DragDropEffects.None)
                {
                    handler.Drop(dropInfo);
                }
            }

            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;
        }

        private static DropInfo CreateDropInfo(UIElement target, DragEventArgs e)
        {
            object data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data;
            var position = e.GetPosition(target);
            return new DropInfo(data, position, InsertIndexAt(target, position), target);
        }

        private static int InsertIndexAt(UIElement target, Point position)
        {
            var itemsControl = target as ItemsControl;
            if (itemsControl == null)
            {
                return 0;
            }

            var hit = target.InputHitTest(position) as DependencyObject;
            var container = hit == null ? null : ItemsControl.ContainerFromElement(itemsControl, hit) as FrameworkElement;
            int index = container == null ? -1 : itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            if (index < 0)
            {
                return itemsControl.Items.Count;
            }

            // The second half of an item means after it.
            var inItem = target.TranslatePoint(position, container);
            bool secondHalf = IsHorizontalItem(container)
                ? inItem.X > container.ActualWidth / 2
                : inItem.Y > container.ActualHeight / 2;
            return secondHalf ? index + 1 : index;
        }

        private static void UpdateAdorner(UIElement target, DropInfo dropInfo)
        {
            var type = dropInfo.DropTargetAdorner;
            if (type == null || !typeof(DropTargetAdorner).IsAssignableFrom(type))
            {
                RemoveAdorner();
                return;
            }

            if (adorner == null || adorner.GetType() != type || adorner.AdornedElement != target)
            {
                RemoveAdorner();
                var layer = AdornerLayer.GetAdornerLayer(target);
                if (layer == null)
                {
                    return;
                }
                var created = (DropTargetAdorner)Activator.CreateInstance(type, target);
                created.DropInfo = dropInfo;
                layer.Add(created);
                adorner = created;
            }

            adorner.DropInfo = dropInfo;
            adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (adorner == null)
            {
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
            if (layer != null)
            {
                layer.Remove(adorner);
            }
            adorner = null;
        }

        /// <summary>
        /// Used by drag sources without a DragHandler: the item itself is moved.
        /// </summary>
        private class DefaultDragHandler : IDragSource
        {
            public void StartDrag(DragInfo dragInfo)
            {
                dragInfo.Data = dragInfo.SourceItem;
                dragInfo.Effects = DragDropEffects.Move;
            }
        }
    }
}
