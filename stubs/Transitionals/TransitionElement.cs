// Stands in for the animated content switcher element of the transition library.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Transitionals.Controls
{
    /// <summary>
    /// Shows Content through a ContentPresenter, so elements are shown as they are and other
    /// objects through their DataTemplates. A new Content replaces the old one with the current
    /// Transition, or at once when Transition is null or the element has no size yet.
    /// </summary>
    public class TransitionElement : FrameworkElement
    {
        private static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(TransitionElement),
                new FrameworkPropertyMetadata(null, OnContentChanged));

        private readonly Grid host = new Grid { ClipToBounds = true };
        private ContentPresenter current;
        private ContentPresenter leaving;
        // Counts transitions, so the end of an interrupted one does nothing.
        private int generation;

        public TransitionElement()
        {
            AddVisualChild(host);
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public Transition Transition { get; set; }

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
            return host;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            host.Measure(availableSize);
            return host.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            host.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TransitionElement)d).SwitchContent(e.NewValue);
        }

        private void SwitchContent(object newContent)
        {
            // A transition still running ends at once, so no element is shown twice.
            FinishTransition();

            var previous = current;
            current = null;
            if (newContent != null)
            {
                current = new ContentPresenter { Content = newContent };
                host.Children.Add(current);
            }

            if (previous == null)
            {
                return;
            }

            var transition = Transition;
            if (transition == null || ActualWidth <= 0 || ActualHeight <= 0 || !IsVisible)
            {
                Discard(previous);
                return;
            }

            leaving = previous;
            int thisGeneration = ++generation;
            transition.Begin(previous, current, RenderSize, () =>
            {
                if (thisGeneration == generation)
                {
                    FinishTransition();
                }
            });
        }

        private void FinishTransition()
        {
            generation++;
            if (leaving != null)
            {
                Discard(leaving);
                leaving = null;
            }
            if (current != null)
            {
                Reset(current);
            }
        }

        private void Discard(ContentPresenter presenter)
        {
            Reset(presenter);
            host.Children.Remove(presenter);
            // Frees an element content so it can be shown again elsewhere.
            presenter.Content = null;
        }

        private static void Reset(ContentPresenter presenter)
        {
            presenter.BeginAnimation(UIElement.OpacityProperty, null);
            presenter.Opacity = 1;
            presenter.RenderTransform = Transform.Identity;
        }
    }
}
