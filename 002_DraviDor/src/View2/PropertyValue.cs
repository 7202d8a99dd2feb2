/*
 * Wraps a single UI value so code can write it without hearing its own writes, while still being
 * told when anything else changes it. UIValue watches a dependency property through
 * DependencyPropertyDescriptor. PropertyUIValue watches a plain property through a named change
 * event using Rx. In both, OnUserChange registers callbacks and returns a disposable that removes
 * them, Set raises suspendNotification around the write, and Dispose detaches the change listener.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Reactive.Linq;

namespace DraviDor.View2
{
    public class UIValue : IDisposable, IUIValue
    {
        private List<Action> userChangeHandlers = new List<Action>();

        DependencyObject dependencyObject;
        DependencyProperty property;
        DependencyPropertyDescriptor dpd;
        EventHandler changedHandler;
        bool suspendNotification;
        bool disposed;

        public UIValue(DependencyObject dependencyObject, DependencyProperty property)
        {
            this.dependencyObject = dependencyObject;
            this.property = property;

            changedHandler = (a, b) =>
            {
                // Changes raised while Set is writing are skipped, so only changes from other
                // sources reach the callbacks.
                if (!suspendNotification)
                {
                    foreach (Action h in userChangeHandlers)
                    {
                        h();
                    }
                }
            };

            dpd = DependencyPropertyDescriptor.FromProperty(property, dependencyObject.GetType());
            // Without a descriptor no listener is attached, and the callbacks are never called.
            if (dpd != null)
            {
                dpd.AddValueChanged(dependencyObject, changedHandler);
            }
        }

        public void Dispose()
        {
            if (! disposed)
            {
                // disposed makes a second Dispose do nothing. Registered callbacks are kept, but
                // once the listener is removed they no longer fire.
                disposed = true;
                if (dpd != null)
                {
                    dpd.RemoveValueChanged(dependencyObject, changedHandler);
                }
            }
        }

        public IDisposable OnUserChange(Action action)
        {
            userChangeHandlers.Add(action);
            return new DelegateDisposable(() =>
            {
                if (userChangeHandlers.Contains(action))
                {
                    userChangeHandlers.Remove(action);
                }
            });
        }

        public void Set(object value)
        {
            suspendNotification = true;
            // The try/finally clears the flag even if SetValue throws, so later changes are still
            // reported.
            try
            {
                dependencyObject.SetValue(property, value);
            }
            finally
            {
                suspendNotification = false;
            }
        }
    }

    public class PropertyUIValue : IDisposable, IUIValue
    {
        private List<Action> userChangeHandlers = new List<Action>();

        IDisposable eventSubscription;
        PropertyInfo propertyInfo;
        bool suspendNotification;
        bool disposed;
        object target;

        public PropertyUIValue(object target, string propertyName, string changedEventName)
        {
            this.target = target;
            this.propertyInfo = target.GetType().GetProperty(propertyName);
            eventSubscription = Observable.FromEventPattern(target, changedEventName)
                .Where(x => !suspendNotification)
                .Subscribe(a =>
                {
                    foreach (Action h in userChangeHandlers)
                    {
                        h();
                    }
                });
        }

        public void Dispose()
        {
            if (! disposed)
            {
                disposed = true;
				if (eventSubscription != null)
				{
					eventSubscription.Dispose();
					eventSubscription = null;
				}
            }
        }

        public IDisposable OnUserChange(Action action)
        {
            userChangeHandlers.Add(action);
			return new DelegateDisposable(() =>
			{
				if (userChangeHandlers.Contains(action))
				{
				    userChangeHandlers.Remove(action);
				}
			});
        }

        public void Set(object value)
        {
            suspendNotification = true;
            try
            {
                // Writes through reflection; the third argument, null, is the index list for a
                // non-indexed property.
                propertyInfo.SetValue(target, value, null);
            }
            finally
            {
                suspendNotification = false;
            }
        }
    }
}
