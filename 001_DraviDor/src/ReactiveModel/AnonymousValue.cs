using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;

namespace DraviDor.ReactiveModel
{
    //provides an IValue for a reactive value from a closure and an Action<CancellationToken, Action> that inserts the action to be
    //called when the current value might have changed
    public class AnonymousValue<T> : IValueRead<T>
    {
        Func<T> current;
        Action<CancellationToken, Action> listen;
        public T Current { get { return current(); } }

        public AnonymousValue(Func<T> current, Action<CancellationToken, Action> listen) : base()
        {
            if (current == null)
                throw new ArgumentNullException("current");
            if (listen == null)
                throw new ArgumentNullException("listen");
            
            this.current = current;
            this.listen = listen;
        }

        /// <summary>
        /// Handlers fire only when the value may have changed, not once at the start.
        /// </summary>
        public void Listen(CancellationToken lifetime, Action handler)
        {
            listen(lifetime, handler);
        }

        public void LatestValue(CancellationToken lifetime, Action<T> handler)
        {
            // Gives the handler the present value first, then again on each possible change.
            handler(Current);
            listen(lifetime, () => handler(Current));
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var lifetimeSource = new CancellationTokenSource();
            // Unlike LatestValue, subscribers get no initial value, and OnCompleted is never sent.
            Listen(lifetimeSource.Token, () => observer.OnNext(Current));
            // Disposing cancels the token, leaving it to listen to drop the handler.
            return Disposable.Create(() => lifetimeSource.Cancel());
        }
    }
}
