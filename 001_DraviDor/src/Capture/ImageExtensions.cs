/*
 * Holds Rx operators for streams of disposable items and a bitmap resizing helper. The two filters
 * dispose every item they drop, so an item that never reaches the subscriber is still released.
 * ItemContainer pairs an item with a release action that runs at most once.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;

namespace DraviDor.Capture
{
    public static class ImageExtensions
    {
        public static IObservable<T> SampleDisposable<T>(this IObservable<T> stream, TimeSpan interval) where T : IDisposable
        {
            // This timestamp lives outside Observable.Create, so every subscription to the
            // returned observable shares one sampling clock.
            DateTime? lastTimeStamp = null;
            return Observable.Create<T>(observer =>
            {
                return stream.Subscribe(item =>
                {
                    var now = DateTime.UtcNow;
                    // Example with a 100 ms interval: items at 0, 40 and 120 ms are passed,
                    // disposed and passed. 120 - 0 ≥ 100, and the clock only moves when an item
                    // passes.
                    if (!lastTimeStamp.HasValue || now - lastTimeStamp.Value >= interval)
                    {
                        observer.OnNext(item);
                        lastTimeStamp = now;
                    }
                    else
                    {
                        item.Dispose();
                    }
                }, observer.OnError, observer.OnCompleted);
            });
        }

        public static IObservable<T> WhereDisposable<T>(this IObservable<T> stream, Func<T, bool> predicate) where T : IDisposable
        {
            return Observable.Create<T>(observer =>
            {
                return stream.Subscribe(item =>
                {
                    if (predicate(item))
                    {
                        observer.OnNext(item);
                    }
                    else
                    {
                        // A rejected item is disposed here, so only items that pass the predicate
                        // remain the subscriber's to release.
                        item.Dispose();
                    }
                }, observer.OnError, observer.OnCompleted);
            });
        }

        public static Bitmap StretchToAspect(this Bitmap source, double targetAspect)
        {
            Size newSize;
            // Widens or heightens the canvas to the target aspect without cropping, then stretches
            // the whole source onto it. For example, 1920x1080 with a target of 4/3 (1.78 > 1.33)
            // becomes 1920 x (int)(1920 / 1.333) = 1440.
            if (((double)source.Width / (double)source.Height) > targetAspect)
            {
                newSize = new Size(source.Width, (int)(source.Width / targetAspect));
            }
            else
            {
                newSize = new Size((int)(source.Height * targetAspect), source.Height);
            }
            // The new bitmap belongs to the caller, and the source is left as is.
            Bitmap newImage = new Bitmap(newSize.Width, newSize.Height, source.PixelFormat);
            using (var gfx = Graphics.FromImage(newImage))
            {
                gfx.DrawImage(source, 0, 0, newSize.Width, newSize.Height);
                return newImage;
            }
        }

        private static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source,
                [MarshalAs(UnmanagedType.U4)] uint Length);
        }
    }
}

namespace DraviDor.Capture
{
    /// <summary>
    /// Simple wrapper that frees its item once when disposed. 
    /// </summary>
    public class ItemContainer<T> : IDisposable
    {
        private Action<T> free;
        private bool disposed;

        public T Item { get; private set; }

        /// <summary>
        /// The free action receives Item on the first Dispose only. Item remains readable
        /// afterwards.
        /// </summary>
        internal ItemContainer(T item, Action<T> free)
        {
            this.Item = item;
            this.free = free;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                free(Item);
            } 
        }
    }
}
