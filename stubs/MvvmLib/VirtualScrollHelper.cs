// Stand-in for the MVVM helper library's virtual scrolling helper for self-drawing controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MvvmLib
{
    /// <summary>
    /// Follows the nearest ScrollViewer around a control that draws only its visible part. While
    /// the control is loaded, any scroll or viewport change of that ScrollViewer redraws the
    /// control, and GetVisibleRegion tells which part of it is on screen.
    /// </summary>
    public class VirtualScrollHelper
    {
        private readonly FrameworkElement element;
        private ScrollViewer scrollViewer;

        public VirtualScrollHelper(FrameworkElement element)
        {
            this.element = element;
            element.Loaded += OnLoaded;
            element.Unloaded += OnUnloaded;
            if (element.IsLoaded)
            {
                Attach();
            }
        }

        /// <summary>
        /// The visible part of the control in its own coordinates: its bounds clipped by the
        /// viewport of the nearest ScrollViewer, or the whole bounds when there is none. Empty
        /// when nothing of it is visible or it has no size.
        /// </summary>
        public Rect GetVisibleRegion()
        {
            var bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return Rect.Empty;
            }

            var viewer = scrollViewer ?? FindScrollViewer();
            if (viewer == null || !viewer.IsAncestorOf(element))
            {
                return bounds;
            }

            var viewport = new Rect(0, 0, viewer.ViewportWidth, viewer.ViewportHeight);
            if (viewport.Width <= 0 || viewport.Height <= 0)
            {
                viewport = new Rect(0, 0, viewer.ActualWidth, viewer.ActualHeight);
            }

            var presenter = FindPresenter(viewer) ?? (Visual)viewer;
            if (!presenter.IsAncestorOf(element))
            {
                presenter = viewer;
            }
            Rect visible = presenter.TransformToDescendant(element).TransformBounds(viewport);
            visible.Intersect(bounds);
            if (visible.IsEmpty || visible.Width <= 0 || visible.Height <= 0)
            {
                return Rect.Empty;
            }
            return visible;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Attach();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Detach();
        }

        private void Attach()
        {
            Detach();
            scrollViewer = FindScrollViewer();
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged += OnScrollChanged;
            }
            element.InvalidateVisual();
        }

        private void Detach()
        {
            if (scrollViewer != null)
            {
                scrollViewer.ScrollChanged -= OnScrollChanged;
                scrollViewer = null;
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            element.InvalidateVisual();
        }

        private ScrollViewer FindScrollViewer()
        {
            DependencyObject current = element;
            while (current != null)
            {
                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
                var viewer = current as ScrollViewer;
                if (viewer != null)
                {
                    return viewer;
                }
            }
            return null;
        }

        private static Visual FindPresenter(ScrollViewer viewer)
        {
            if (viewer.Template == null)
            {
                return null;
            }
            return viewer.Template.FindName("PART_ScrollContentPresenter", viewer) as Visual;
        }
    }
}
