using System;

namespace DraviDor.ReactiveModelView
{
    /// <summary>
    /// A nested view model read from a stream: keeps the latest one, disposes the one it replaces
    /// and calls onChanged after each change. Dispose ends the subscription and disposes the last.
    /// </summary>
    public class ViewItem : IDisposable
    {
        private readonly IDisposable subscription;

        public FRPViewModel Value { get; private set; }

        public ViewItem(IObservable<FRPViewModel> values, Action onChanged)
        {
            subscription = values.Subscribe(x =>
            {
                var old = Value;
                Value = x;
                onChanged();
                if (old != null && old != x)
                    old.Dispose();
            });
        }

        public void Dispose()
        {
            subscription.Dispose();
            if (Value != null)
                Value.Dispose();
            Value = null;
        }
    }
}
