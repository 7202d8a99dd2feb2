/*
 * Attached properties that turn any FrameworkElement into a colour-picking surface. Each value
 * emitted by the observable bound to StartPicking arms the element. The element then takes mouse
 * capture, shows the picker cursor, and reports each pointer move inside its bounds to the
 * UpdatePickLocation command as a normalized Point. The next mouse press disarms it, releases
 * capture, clears the cursor and runs PickOk. Subscriptions are kept per element in a static
 * dictionary, so rebinding StartPicking drops the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using Cursor = System.Windows.Input.Cursor;
using Drawing = System.Drawing;

namespace DraviDor.View
{
	/// <summary>
	/// This class contains attached properties for color pickers used in the UI.
	/// </summary>
	public static class ColorPickerBehaviour
	{
        /// <summary>
        /// Built once, from the picker.png resource with its hotspot at 0,15, and then reused for
        /// every element.
        /// </summary>
        static Cursor pickCursor;

        public static Cursor GetPickCursor()
        {
            if (pickCursor != null)
                return pickCursor;

            pickCursor = CursorBuilder.FromGdiBitmap(new Drawing.Bitmap(Application.GetResourceStream(new Uri("pack://application:,,,/View/Images/picker.png")).Stream), 0, 15);
            return pickCursor;
        }

		public static readonly DependencyProperty PickOkProperty =
			DependencyProperty.RegisterAttached("PickOk", typeof(ICommand), typeof(ColorPickerBehaviour), new UIPropertyMetadata(null));

		public static ICommand GetPickOk(FrameworkElement element)
		{
			return (ICommand)element.GetValue(PickOkProperty);
		}

		public static void SetPickOk(FrameworkElement element, ICommand value)
		{
			element.SetValue(PickOkProperty, value);
		}

		public static readonly DependencyProperty UpdatePickLocationProperty =
			DependencyProperty.RegisterAttached("UpdatePickLocation", typeof(ICommand), typeof(ColorPickerBehaviour), new UIPropertyMetadata(null));

		public static ICommand GetUpdatePickLocation(FrameworkElement element)
		{
			return (ICommand)element.GetValue(UpdatePickLocationProperty);
		}

		public static void SetUpdatePickLocation(FrameworkElement element, ICommand value)
		{
			element.SetValue(UpdatePickLocationProperty, value);
		}

		public static readonly DependencyProperty StartPickingProperty =
            DependencyProperty.RegisterAttached("StartPicking", typeof(IObservable<bool>), typeof(ColorPickerBehaviour), new UIPropertyMetadata(null, OnStartPickingChanged));

		public static IObservable<bool> GetStartPicking(FrameworkElement element)
		{
			return (IObservable<bool>)element.GetValue(StartPickingProperty);
		}

		public static void SetStartPicking(FrameworkElement element, IObservable<bool> value)
		{
			element.SetValue(StartPickingProperty, value);
		}

        /// <summary>
        /// Holds the single live subscription to each element's StartPicking observable; entries
        /// are removed only when that property changes again.
        /// </summary>
        static Dictionary<object, IDisposable> currentSubscriptions = new Dictionary<object, IDisposable>();
        
		private static void OnStartPickingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			var element = depObj as FrameworkElement;
			if (element == null) return;

            // The earlier observable's subscription is disposed first, so an element reacts only
            // to its latest value; setting the property to null just removes it.
            if (currentSubscriptions.ContainsKey(element))
            {
                currentSubscriptions[element].Dispose();
                currentSubscriptions.Remove(element);
            }

			if (e.NewValue == null) return;

            // If subscribing throws, the exception is dropped and the element is left without a
            // subscription.
            try
            {
				// Every value the observable emits, true or false, starts picking; the handlers are
				// removed first so a second value does not attach them twice. Capturing the
				// mouse means moves and the final click still arrive when the pointer leaves the
				// element.
				currentSubscriptions[element] = ((IObservable<bool>)e.NewValue).Subscribe(a => {
					element.MouseDown -= element_MouseDown;
					element.MouseDown += element_MouseDown;
					element.MouseMove -= element_MouseMove;
					element.MouseMove += element_MouseMove;
					element.Cursor = GetPickCursor();
                    element.CaptureMouse();
                });
            }
            catch (Exception)
            {
            }
		}

		static void element_MouseMove(object sender, MouseEventArgs e)
		{
			// The handlers are shared static methods, so the element is taken from OriginalSource
			// rather than from a closure.
			var element = e.OriginalSource as FrameworkElement;
			var cmd = GetUpdatePickLocation(element);
			if (cmd != null)
			{
				var pos = e.GetPosition(element);

				// The position is divided by the element's actual size: at 30,60 on a 120x80
				// element, the command receives 0.25,0.75. Points at or past the right or bottom
				// edge, or negative points while captured outside the element, are not sent.
				pos.X = pos.X / element.ActualWidth;
				pos.Y = pos.Y / element.ActualHeight;
				if (pos.X >= 0 && pos.X < 1 && pos.Y >= 0 && pos.Y < 1)
				{
					cmd.Execute(pos);
				}
			}
		}

		static void element_MouseDown(object sender, MouseButtonEventArgs e)
		{
			var element = e.OriginalSource as FrameworkElement;
			element.MouseDown -= element_MouseDown;
			element.MouseMove -= element_MouseMove;
			element.Cursor = null;
            element.ReleaseMouseCapture();

			// PickOk runs with a null parameter once picking has ended; the chosen location has
			// already gone out through UpdatePickLocation.
			if(GetPickOk(element) != null)
				GetPickOk(element).Execute(null);
		}
	}
}
