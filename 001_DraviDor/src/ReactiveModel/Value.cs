using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading;

namespace DraviDor.ReactiveModel
{
    /// <summary>
    /// A reactive cell holding the latest value. Setting Current to a value that differs by Equals
    /// notifies the handlers synchronously; an equal value raises nothing.
    /// </summary>
    public class Value<T> : IValueRead<T>
    {
        private readonly object gate = new object();
        private readonly List<Action<T>> handlers = new List<Action<T>>();
        private T current;

        public Value(T initial)
        {
            current = initial;
        }

        public T Current
        {
            get { return current; }
            set
            {
                Action<T>[] toCall;
                lock (gate)
                {
                    if (EqualityComparer<T>.Default.Equals(current, value))
                        return;
                    current = value;
                    toCall = handlers.ToArray();
                }
                foreach (var handler in toCall)
                    handler(value);
            }
        }

        /// <summary>
        /// Handlers fire on each change only, not once at the start.
        /// </summary>
        public void Listen(CancellationToken lifetime, Action handler)
        {
            AddHandler(lifetime, _ => handler());
        }

        /// <summary>
        /// Gives the handler the present value first, then again on each change.
        /// </summary>
        public void LatestValue(CancellationToken lifetime, Action<T> handler)
        {
            handler(Current);
            AddHandler(lifetime, handler);
        }

        /// <summary>
        /// Replays the current value to the new subscriber, then sends each change.
        /// </summary>
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var lifetimeSource = new CancellationTokenSource();
            LatestValue(lifetimeSource.Token, observer.OnNext);
            return Disposable.Create(() => lifetimeSource.Cancel());
        }

        private void AddHandler(CancellationToken lifetime, Action<T> handler)
        {
            if (lifetime.IsCancellationRequested)
                return;
            lock (gate)
                handlers.Add(handler);
            lifetime.Register(() =>
            {
                lock (gate)
                    handlers.Remove(handler);
            });
        }
    }
}
