using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace DraviDor
{
    /// <summary>
    /// Attaches event handlers for the life of a cancellation token.
    /// </summary>
    public static class EventObserver
    {
        private class Forwarder<TArgs>
        {
            public Action<TArgs> OnEvent;

            public void Invoke(object sender, TArgs args)
            {
                OnEvent(args);
            }
        }

        public static void Listen<THandler, TArgs>(CancellationToken lifetime, Action<THandler> add, Action<THandler> remove, Action<TArgs> onEvent)
        {
            if (lifetime.IsCancellationRequested)
                return;
            var forwarder = new Forwarder<TArgs> { OnEvent = onEvent };
            var handler = (THandler)(object)Delegate.CreateDelegate(typeof(THandler), forwarder, typeof(Forwarder<TArgs>).GetMethod("Invoke"));
            add(handler);
            lifetime.Register(() => remove(handler));
        }

        /// <summary>
        /// Finds the event by name; the handler is called with no arguments.
        /// </summary>
        public static void Listen(CancellationToken lifetime, object target, string eventName, Action handler)
        {
            var eventInfo = target.GetType().GetEvent(eventName);
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var body = Expression.Invoke(Expression.Constant(handler));
            var typed = Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile();
            EventLifetime.ListenWithDelegate(lifetime, target, eventName, typed);
        }
    }

    public static class EventLifetime
    {
        public static void ListenWithDelegate(CancellationToken lifetime, object target, string eventName, Delegate handler)
        {
            if (lifetime.IsCancellationRequested)
                return;
            var eventInfo = target.GetType().GetEvent(eventName);
            eventInfo.AddEventHandler(target, handler);
            lifetime.Register(() => eventInfo.RemoveEventHandler(target, handler));
        }
    }

    public static class CollectionObserver
    {
        public static void Watch<T>(ObservableCollection<T> collection, CancellationToken lifetime, Action<NotifyCollectionChangedEventArgs> handler)
        {
            EventObserver.Listen<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(lifetime,
                h => collection.CollectionChanged += h,
                h => collection.CollectionChanged -= h,
                handler);
        }
    }
}
