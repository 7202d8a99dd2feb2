/*
 * Turns WPF events into plain callbacks tied to a cancellation lifetime. Each method checks its
 * callback for null before subscribing, then passes EventObserver.Listen the lambdas that add and
 * remove its handler on the control, plus a handler for the event arguments. The click, focus,
 * selection and left-button methods drop those arguments and call a parameterless action, while
 * MouseDoubleClick and KeyDown pass them on.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DraviDor.ReactiveModel;
using Control = System.Windows.Controls.Control;
using MenuItem = System.Windows.Controls.MenuItem;

namespace DraviDor.WpfHelpers
{
    public static class WpfEventObserver
    {
        public static void ButtonClick(CancellationToken lifetime, Button button, Action onClick)
        {
            // Checking here makes a missing callback fail when the subscription is made rather
            // than on the first click.
            if (onClick == null) { throw new ArgumentNullException("onClick"); }

            EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(lifetime,
                h => button.Click += h,
                h => button.Click -= h,
                a => onClick());
        }

        public static void MenuItemClick(CancellationToken lifetime, MenuItem menuItem, Action onClick)
        {
            if (onClick == null) { throw new ArgumentNullException("onClick"); }

            EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(lifetime,
                h => menuItem.Click += h,
                h => menuItem.Click -= h,
                a => onClick());
        }

        #region Control events

        /// <summary>
        /// LostFocus is a bubbling routed event, so the handler also runs when a descendant of the
        /// element loses focus.
        /// </summary>
        public static void LostFocus(CancellationToken lifetime, FrameworkElement element, Action handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<RoutedEventHandler, RoutedEventArgs>(lifetime,
                h => element.LostFocus += h,
                h => element.LostFocus -= h,
                _ => handler());
        }

        /// <summary>
        /// Selector is the base of list controls such as ListBox and ComboBox, so this one method
        /// serves all of them.
        /// </summary>
        public static void SelectionChanged(CancellationToken lifetime, Selector selector, Action handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<SelectionChangedEventHandler, SelectionChangedEventArgs>(lifetime,
                h => selector.SelectionChanged += h,
                h => selector.SelectionChanged -= h,
                _ => handler());
        }

        #endregion

        #region Mouse events

        /// <summary>
        /// Like the other parameterless wrappers, the handler cannot see which element raised the
        /// event or where the mouse was.
        /// </summary>
        public static void MouseLeftButtonDown(CancellationToken lifetime, FrameworkElement element, Action handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(lifetime,
                h => element.MouseLeftButtonDown += h,
                h => element.MouseLeftButtonDown -= h,
                _ => handler());
        }

        public static void MouseLeftButtonUp(CancellationToken lifetime, FrameworkElement element, Action handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(lifetime,
                h => element.MouseLeftButtonUp += h,
                h => element.MouseLeftButtonUp -= h,
                _ => handler());
        }

        /// <summary>
        /// An Action of MouseEventArgs is accepted where one of MouseButtonEventArgs is needed
        /// because Action is contravariant in its argument.
        /// </summary>
        public static void MouseDoubleClick(CancellationToken lifetime, Control control, Action<MouseEventArgs> handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<MouseButtonEventHandler, MouseButtonEventArgs>(lifetime,
                h => control.MouseDoubleClick += h,
                h => control.MouseDoubleClick -= h,
                handler);
        }

        #endregion

        #region Key events

        /// <summary>
        /// The arguments are forwarded so the caller can read the pressed key or mark the event
        /// handled.
        /// </summary>
        public static void KeyDown(CancellationToken lifetime, FrameworkElement element, Action<KeyEventArgs> handler)
        {
            if (handler == null) { throw new ArgumentNullException("handler"); }

            EventObserver.Listen<KeyEventHandler, KeyEventArgs>(lifetime,
                h => element.KeyDown += h,
                h => element.KeyDown -= h,
                handler);
        }

        #endregion
    }
}
