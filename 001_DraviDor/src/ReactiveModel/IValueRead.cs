namespace DraviDor.ReactiveModel {
    using System;
    using System.Threading;
    /// <summary>
    /// A value that may be assigned to listeners, with immediate/lazy propagation.
    /// </summary>
    public interface IValueRead<T> : IObservable<T> {
        /// <summary>
        /// The latest value. You can read this at any time (e.g., inside a propagating listener).
        /// </summary>
        T Current { get; }
        /// <summary>
        /// Schedule a handler to be invoked regardless of whether or not the data has a new value.
        /// </summary>
        /// <param name="lifetime">Cancellation token representing lifetime of handler.</param>
        /// <param name="handler">Handler to invoke.</param>
        void Listen(CancellationToken lifetime, Action handler);
        /// <summary>
        /// Schedule a handler to be invoked with the latest value, waiting for that value to exist if it currently does not.
        /// </summary>
        /// <param name="lifetime">Cancellation token representing lifetime of handler.</param>
        /// <param name="handler">Handler to invoke.</param>
        void LatestValue(CancellationToken lifetime, Action<T> handler);
    }
}
