using System;
using System.Threading;

namespace DraviDor
{
    /// <summary>
    /// Runs an action once, on the first Dispose.
    /// </summary>
    public class DelegateDisposable : IDisposable
    {
        public static readonly IDisposable NullDisposable = new DelegateDisposable(() => { });

        private Action action;

        public DelegateDisposable(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            var toRun = Interlocked.Exchange(ref action, null);
            if (toRun != null)
                toRun();
        }
    }

    /// <summary>
    /// A borrowed reference to a shared resource; Dispose hands it back once.
    /// </summary>
    public class ResourceRef<T> : IDisposable
    {
        private readonly DelegateDisposable release;

        public T Value { get; private set; }

        public ResourceRef(T value, Action release)
        {
            this.Value = value;
            this.release = new DelegateDisposable(release);
        }

        public void Dispose()
        {
            release.Dispose();
        }
    }
}
