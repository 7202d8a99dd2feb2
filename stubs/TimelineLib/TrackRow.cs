// Stands in for the scrolling track row of the timeline control library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TimelineLib
{
    /// <summary>
    /// One track in the right-hand column: a ScrollViewer without bars that the timeline scrolls
    /// to its HorizontalOffset, so self-drawing tracks see their visible part and redraw on
    /// every scroll. Every row is as wide as the widest track, so all rows scroll alike.
    /// </summary>
    internal class TrackRow : ScrollViewer
    {
        private readonly TrackPanel panel;

        public TrackRow(TimelineControl owner, UIElement track)
        {
            panel = new TrackPanel(owner, this) { Child = track };
            Content = panel;
            Focusable = false;
            Padding = new Thickness(0);
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        /// <summary>
        /// The width the track asks for, which sets how far the timeline can scroll.
        /// </summary>
        public double TrackWidth
        {
            get { return panel.Child == null ? 0 : panel.Child.DesiredSize.Width; }
        }

        /// <summary>
        /// Lets go of the track, so it can be shown elsewhere.
        /// </summary>
        public void Release()
        {
            panel.Child = null;
        }

        public void InvalidateTrackWidth()
        {
            panel.InvalidateMeasure();
        }

        // The wheel and the keys go on to the timeline instead of scrolling this row alone.
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
        }
    }

    /// <summary>
    /// Holds the track at its own width (time 0 at its left edge), at least as wide as the
    /// timeline's content, and turns a request to bring part of the track into view into a
    /// scroll of the whole timeline.
    /// </summary>
    internal class TrackPanel : FrameworkElement
    {
        private readonly TimelineControl owner;
        private readonly TrackRow row;
        private UIElement child;

        public TrackPanel(TimelineControl owner, TrackRow row)
        {
            this.owner = owner;
            this.row = row;
            AddHandler(RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler(OnRequestBringIntoView));
        }

        public UIElement Child
        {
            get { return child; }
            set
            {
                if (child != null)
                {
                    RemoveVisualChild(child);
                }
                child = value;
                if (child != null)
                {
                    AddVisualChild(child);
                }
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount
        {
            get { return child == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (child == null || index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return child;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (child == null)
            {
                return new Size(owner.ContentExtent, 0);
            }
            child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
            return new Size(Math.Max(child.DesiredSize.Width, owner.ContentExtent), child.DesiredSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (child != null)
            {
                child.Arrange(new Rect(finalSize));
            }
            return finalSize;
        }

        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            var target = e.TargetObject as Visual;
            var element = e.TargetObject as UIElement;
            if (target == null || target == this || !target.IsDescendantOf(this))
            {
                return;
            }

            Rect rect = e.TargetRect;
            if (rect.IsEmpty)
            {
                if (element == null)
                {
                    return;
                }
                rect = new Rect(element.RenderSize);
            }
            rect = target.TransformToAncestor(this).TransformBounds(rect);
            e.Handled = true;

            owner.ShowRange(rect.Left, rect.Right);
            // The rows' vertical scroller still brings the row into view.
            row.BringIntoView(new Rect(0, rect.Top, 1, rect.Height));
        }
    }
}
