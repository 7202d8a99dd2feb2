using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace DraviDor
{
    public static class ObservableExtensions
    {
        /// <summary>
        /// Each new subscriber gets initial first, then the source, so a late subscriber does not wait.
        /// </summary>
        public static IObservable<T> Prime<T>(this IObservable<T> source, T initial)
        {
            return source.StartWith(initial);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static DateTime FromEpoch(long seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        public static long ToEpoch(this DateTime utc)
        {
            return (long)(utc - Epoch).TotalSeconds;
        }
    }
}
