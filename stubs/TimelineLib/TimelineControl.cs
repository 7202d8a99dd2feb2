// Stands in for the timeline control of the timeline control library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace TimelineLib
{
    /// <summary>
    /// A timeline: a time ruler on top, one row per track below it (the track's thumb in the left
    /// column, the track itself on the right), a playhead at ThumbPosition and a horizontal scroll
    /// bar. Tracks and TrackThumbs pair up by index; each row is as high as the taller of the two.
    /// The track column scrolls by HorizontalOffset and scales with PixelsPerSecond: a track
    /// element has time 0 at its left edge and is as wide as it asks to be.
    /// </summary>
    public class TimelineControl : Control
    {
        public static readonly DependencyProperty PixelsPerSecondProperty =
            DependencyProperty.Register("PixelsPerSecond", typeof(double), typeof(TimelineControl),
                new FrameworkPropertyMetadata(10.0, OnScaleChanged));

        public static readonly DependencyProperty FramesPerSecondProperty =
            DependencyProperty.Register("FramesPerSecond", typeof(double), typeof(TimelineControl),
                new FrameworkPropertyMetadata(12.0, OnScaleChanged));

        public static readonly DependencyProperty ThumbPositionProperty =
            DependencyProperty.Register("ThumbPosition", typeof(TimeSpan), typeof(TimelineControl),
                new FrameworkPropertyMetadata(TimeSpan.Zero, OnThumbPositionChanged));

        private const string ThumbColumnGroup = "TimelineTrackThumbs";

        private readonly ObservableCollection<UIElement> tracks = new ObservableCollection<UIElement>();
        private readonly ObservableCollection<UIElement> trackThumbs = new ObservableCollection<UIElement>();
        private readonly Dictionary<UIElement, TrackRow> trackRows = new Dictionary<UIElement, TrackRow>();
        private readonly HashSet<UIElement> shownThumbs = new HashSet<UIElement>();

        private readonly Grid root = new Grid();
        private readonly Grid rowsGrid = new Grid();
        private readonly TimelineRuler ruler;
        private readonly PlayheadOverlay playhead;
        private readonly ScrollBar scrollBar = new ScrollBar { Orientation = Orientation.Horizontal, Minimum = 0, Maximum = 0, SmallChange = 20 };

        private double horizontalOffset;
        private double contentExtent;
        private bool updatingScrollBar;
        private bool userSeeking;

        public TimelineControl()
        {
            ruler = new TimelineRuler(this);
            playhead = new PlayheadOverlay(this);

            Grid.SetIsSharedSizeScope(root, true);
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 32, SharedSizeGroup = ThumbColumnGroup });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetColumn(ruler, 1);
            root.Children.Add(ruler);

            // The rows scroll vertically as a whole; the thumb column keeps the width of the
            // ruler's empty corner through the shared size group.
            rowsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, MinWidth = 32, SharedSizeGroup = ThumbColumnGroup });
            rowsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var rowsScroller = new ScrollViewer
            {
                Content = rowsGrid,
                Focusable = false,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            Grid.SetRow(rowsScroller, 1);
            Grid.SetColumnSpan(rowsScroller, 2);
            root.Children.Add(rowsScroller);

            Grid.SetColumn(playhead, 1);
            Grid.SetRowSpan(playhead, 2);
            root.Children.Add(playhead);

            Grid.SetRow(scrollBar, 2);
            Grid.SetColumn(scrollBar, 1);
            scrollBar.ValueChanged += ScrollBar_ValueChanged;
            root.Children.Add(scrollBar);

            // The content is built here; a template from a style would replace it.
            Template = null;
            Focusable = false;
            AddVisualChild(root);

            tracks.CollectionChanged += Rows_CollectionChanged;
            trackThumbs.CollectionChanged += Rows_CollectionChanged;
            LayoutUpdated += (s, e) => UpdateScrollRange();
            PreviewMouseWheel += TimelineControl_PreviewMouseWheel;
        }

        /// <summary>
        /// Raised whenever HorizontalOffset changes, by the user or in code.
        /// </summary>
        public event EventHandler HorizontalOffsetChanged;

        public TimeSpan ThumbPosition
        {
            get { return (TimeSpan)GetValue(ThumbPositionProperty); }
            set { SetValue(ThumbPositionProperty, value); }
        }

        /// <summary>
        /// How far the track column is scrolled, in pixels from time 0. Never negative; kept
        /// within the tracks' width once layout has measured them.
        /// </summary>
        public double HorizontalOffset
        {
            get { return horizontalOffset; }
            set
            {
                double offset = double.IsNaN(value) || value < 0 ? 0 : value;
                if (offset == horizontalOffset)
                {
                    return;
                }
                horizontalOffset = offset;

                updatingScrollBar = true;
                scrollBar.Value = offset;
                updatingScrollBar = false;

                foreach (var row in trackRows.Values)
                {
                    row.ScrollToHorizontalOffset(offset);
                }
                ruler.InvalidateVisual();
                playhead.InvalidateVisual();

                var handler = HorizontalOffsetChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The track elements, one per row in this order.
        /// </summary>
        public IList<UIElement> Tracks
        {
            get { return tracks; }
        }

        /// <summary>
        /// The headers at the left of the rows, paired with Tracks by index.
        /// </summary>
        public IList<UIElement> TrackThumbs
        {
            get { return trackThumbs; }
        }

        /// <summary>
        /// The width every track row takes: the widest track, or a little past the playhead when
        /// that is further right.
        /// </summary>
        internal double ContentExtent
        {
            get { return contentExtent; }
        }

        internal double Pps
        {
            get { return (double)GetValue(PixelsPerSecondProperty); }
        }

        internal double Fps
        {
            get { return (double)GetValue(FramesPerSecondProperty); }
        }

        /// <summary>
        /// The playhead's x in the visible track area.
        /// </summary>
        internal double PlayheadViewX
        {
            get { return ThumbPosition.TotalSeconds * Pps - horizontalOffset; }
        }

        /// <summary>
        /// Moves the playhead to the time under x in the visible track area (used by the ruler).
        /// </summary>
        internal void SeekToViewX(double x)
        {
            double pps = Pps;
            if (pps <= 0)
            {
                return;
            }
            double seconds = Math.Max(0, (x + horizontalOffset) / pps);
            userSeeking = true;
            try
            {
                ThumbPosition = TimeSpan.FromSeconds(seconds);
            }
            finally
            {
                userSeeking = false;
            }
        }

        /// <summary>
        /// Scrolls as little as needed to show the track area from left to right (pixels from
        /// time 0), keeping left in view when both do not fit.
        /// </summary>
        internal void ShowRange(double left, double right)
        {
            double viewport = ruler.ActualWidth;
            if (viewport <= 0)
            {
                return;
            }
            if (left < horizontalOffset)
            {
                HorizontalOffset = left;
            }
            else if (right > horizontalOffset + viewport)
            {
                HorizontalOffset = Math.Min(left, right - viewport);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timeline = (TimelineControl)d;
            timeline.ruler.InvalidateVisual();
            timeline.playhead.InvalidateVisual();
        }

        private static void OnThumbPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timeline = (TimelineControl)d;
            timeline.playhead.InvalidateVisual();
            if (!timeline.userSeeking)
            {
                timeline.KeepPlayheadVisible();
            }
        }

        /// <summary>
        /// A playhead moved in code (playback, seeking) outside the visible area brings it back
        /// into view, a tenth of the width from the left edge.
        /// </summary>
        private void KeepPlayheadVisible()
        {
            double viewport = ruler.ActualWidth;
            if (viewport <= 0)
            {
                return;
            }
            double x = PlayheadViewX;
            if (x < 0 || x > viewport)
            {
                HorizontalOffset = horizontalOffset + x - viewport / 10;
            }
        }

        private void UpdateScrollRange()
        {
            double viewport = rowsGrid.ColumnDefinitions[1].ActualWidth;
            if (viewport <= 0)
            {
                viewport = ruler.ActualWidth;
            }
            double extent = trackRows.Values.Select(r => r.TrackWidth).DefaultIfEmpty(0).Max();
            extent = Math.Max(extent, ThumbPosition.TotalSeconds * Pps + viewport / 10);
            if (extent != contentExtent)
            {
                contentExtent = extent;
                foreach (var row in trackRows.Values)
                {
                    row.InvalidateTrackWidth();
                }
            }
            double maximum = Math.Max(0, extent - viewport);

            if (scrollBar.Maximum != maximum)
            {
                scrollBar.Maximum = maximum;
            }
            if (scrollBar.ViewportSize != viewport)
            {
                scrollBar.ViewportSize = viewport;
                scrollBar.LargeChange = Math.Max(1, viewport * 0.9);
            }
            if (horizontalOffset > maximum)
            {
                HorizontalOffset = maximum;
            }
        }

        private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updatingScrollBar)
            {
                HorizontalOffset = scrollBar.Value;
            }
        }

        /// <summary>
        /// Shift with the wheel scrolls the tracks sideways; the plain wheel scrolls the rows.
        /// </summary>
        private void TimelineControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                HorizontalOffset = Math.Min(scrollBar.Maximum, horizontalOffset - e.Delta / 2.0);
                e.Handled = true;
            }
        }

        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Elements that left a collection leave the grid.
            foreach (var pair in trackRows.Where(p => !tracks.Contains(p.Key)).ToList())
            {
                rowsGrid.Children.Remove(pair.Value);
                pair.Value.Release();
                trackRows.Remove(pair.Key);
            }
            foreach (var thumb in shownThumbs.Where(t => !trackThumbs.Contains(t)).ToList())
            {
                rowsGrid.Children.Remove(thumb);
                shownThumbs.Remove(thumb);
            }

            int rows = Math.Max(tracks.Count, trackThumbs.Count);
            while (rowsGrid.RowDefinitions.Count < rows)
            {
                rowsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            while (rowsGrid.RowDefinitions.Count > rows)
            {
                rowsGrid.RowDefinitions.RemoveAt(rowsGrid.RowDefinitions.Count - 1);
            }

            // New elements join the grid; every element then takes the row of its index.
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackRow row;
                if (!trackRows.TryGetValue(tracks[i], out row))
                {
                    row = new TrackRow(this, tracks[i]);
                    Grid.SetColumn(row, 1);
                    trackRows.Add(tracks[i], row);
                    rowsGrid.Children.Add(row);
                    row.ScrollToHorizontalOffset(horizontalOffset);
                }
                Grid.SetRow(row, i);
            }
            for (int i = 0; i < trackThumbs.Count; i++)
            {
                var thumb = trackThumbs[i];
                if (shownThumbs.Add(thumb))
                {
                    Grid.SetColumn(thumb, 0);
                    rowsGrid.Children.Add(thumb);
                }
                Grid.SetRow(thumb, i);
            }
        }
    }
}
