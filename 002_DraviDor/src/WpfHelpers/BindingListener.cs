/*
 * Watches a dependency property through its property descriptor and detaches when the lifetime
 * token is cancelled. TrackAsValue returns a Value seeded with the current value and updated on
 * each change, TrackValue calls the handler at once and then on each change, and WhenChanged
 * reports later changes only.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using DraviDor.ReactiveModel;

namespace DraviDor.WpfHelpers
{
    /// <summary>
    /// Tracks value changes of a dependency property on an object for as long as the given lifetime lasts.
    /// </summary>
    public static class BindingListener
    {
        public static IValueRead<T> TrackAsValue<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property)
        {
            var result = new Value<T>(GetPropertyValue<T>(obj, property));
            TrackValue<T>(lifetime, obj, property, value => result.Current = value);
            return result;
        }

        public static void TrackValue<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> onValueChanged)
        {
            onValueChanged(GetPropertyValue<T>(obj, property));
            Listen<T>(lifetime, obj, property, onValueChanged);
        }

        public static void WhenChanged<T>(this CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> onValueChanged)
        {
            Listen<T>(lifetime, obj, property, onValueChanged);
        }

        private static T GetPropertyValue<T>(DependencyObject obj, DependencyProperty property)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(property, obj.GetType());
            if (descriptor == null)
            {
                throw new InvalidOperationException("Cannot get DependencyProperty " + property + " on object " + obj);
            }

            // T must match the property's runtime value type or the cast throws; a null value cast
            // to a non-nullable T also throws.
            return (T)descriptor.GetValue(obj);
        }

        private static void Listen<T>(CancellationToken lifetime, DependencyObject obj, DependencyProperty property, Action<T> handler)
        {
            var internalHandler = new EventHandler((a, b) =>
            {
                handler((T)obj.GetValue(property));
            });

            var descriptor = DependencyPropertyDescriptor.FromProperty(property, obj.GetType());
            // With no descriptor nothing is attached and nothing is thrown, so WhenChanged then
            // never calls back, while TrackValue would already have thrown in GetPropertyValue.
            if (descriptor != null)
            {
                descriptor.AddValueChanged(obj, internalHandler);
                // If the token is already cancelled, Register runs the removal at once; with
                // CancellationToken.None the handler stays attached.
                lifetime.Register(() => descriptor.RemoveValueChanged(obj, internalHandler));
            }
        }
    }
}
