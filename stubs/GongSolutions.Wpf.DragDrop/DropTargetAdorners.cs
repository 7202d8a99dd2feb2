// Stands in for the built-in drop target adorners of the ItemsControl drag-and-drop library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        /// <summary>
        /// A line drawn at DropInfo.InsertIndex between the target's item containers.
        /// </summary>
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    internal class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var itemsControl = DropInfo == null ? null : DropInfo.VisualTarget as ItemsControl;
            if (itemsControl == null)
            {
                return;
            }

            var pen = new Pen(SystemColors.HighlightBrush, 2);
            int count = itemsControl.Items.Count;
            if (count == 0)
            {
                drawingContext.DrawLine(pen, new Point(0, 1), new Point(itemsControl.ActualWidth, 1));
                return;
            }

            // Past the last item the line goes after the last container, otherwise before the
            // container at the insert index.
            int index = Math.Min(Math.Max(DropInfo.InsertIndex, 0), count);
            bool after = index == count;
            var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(after ? count - 1 : index) as FrameworkElement;
            if (container == null || !container.IsVisible)
            {
                return;
            }

            var bounds = container.TransformToVisual(AdornedElement).TransformBounds(new Rect(container.RenderSize));
            if (DragDrop.IsHorizontalItem(container))
            {
                double x = after ? bounds.Right : bounds.Left;
                drawingContext.DrawLine(pen, new Point(x, bounds.Top), new Point(x, bounds.Bottom));
            }
            else
            {
                double y = after ? bounds.Bottom : bounds.Top;
                drawingContext.DrawLine(pen, new Point(bounds.Left, y), new Point(bounds.Right, y));
            }
        }
    }
}
