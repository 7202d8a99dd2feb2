using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using DraviDor.Capture;
using DraviDor.CaptureNew;
using DraviDor.Logging;
using MediaCapture;
using Xunit;

namespace DraviDor.Tests
{
    /// <summary>
    /// The camera feed as the live feed model joins it: samples from the capture module become
    /// bitmaps in the live frame buffer. The camera is the stand-in one.
    /// </summary>
    public class CaptureTests
    {
        [Fact]
        public void FramesReachTheLiveBufferUntilSuspendedAndPropertiesAreKept()
        {
            var buffer = new LiveFrameBuffer();
            int frames = 0;
            var enable = new BehaviorSubject<bool>(false);
            var suspend = new BehaviorSubject<bool>(false);
            // The callback copies each sample into a new bitmap of the sample's own size before
            // offering it to the live buffer.
            var module = new CaptureModule(enable, suspend, new MemoryLogger(), sample =>
            {
                var bmp = new Bitmap(sample.MediaWidth, sample.MediaHeight, PixelFormat.Format24bppRgb);
                sample.CopyTo(bmp);
                // ReplaceIfNotInUse gives false while the current frame is being read, so only
                // frames the buffer took are counted.
                if (buffer.ReplaceIfNotInUse(() => bmp))
                {
                    Interlocked.Increment(ref frames);
                }
            }, IntPtr.Zero);
            // Starting from Error proves that the subscription itself delivered Off before the
            // camera was enabled.
            CameraStatus status = CameraStatus.Error;
            module.GetCameraStatus().Subscribe(x => status = x);
            Assert.Equal(CameraStatus.Off, status);
            try
            {
                enable.OnNext(true);
                Assert.Equal(CameraStatus.On, status);
                Assert.True(SpinWait.SpinUntil(() => frames >= 2, TimeSpan.FromSeconds(10)));
                Color first;
                using (var latest = buffer.CloneLatest())
                {
                    first = latest.GetPixel(latest.Width / 2, latest.Height / 2);
                    Assert.Equal(module.GetCurrentFormat().FirstAsync().Wait().Value.Width, latest.Width);
                }
                // A centre pixel that differs from the first one shows the buffer keeps receiving
                // new pictures, not one repeated frame.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    using (var latest = buffer.CloneLatest())
                        return latest.GetPixel(latest.Width / 2, latest.Height / 2) != first;
                }, TimeSpan.FromSeconds(10)));

                suspend.OnNext(true);
                // The first wait lets frames already in flight land before the count is taken; the
                // second shows no more arrive.
                Thread.Sleep(200);
                int suspendedAt = frames;
                Thread.Sleep(300);
                Assert.Equal(suspendedAt, frames);

                var changes = new List<Tuple<DeviceProperty, CameraPropertyState>>();
                module.GetCameraPropertyChanges().Subscribe(changes.Add);
                var property = module.GetSupportedCameraProperties().FirstAsync().Wait().First().Item1;
                module.SetCameraProperty(property, 0.25);
                // There is no wait here, so SetCameraProperty must publish the change before it
                // returns.
                var state = changes.Last(x => x.Item1 == property);
                Assert.Equal(0.25, state.Item2.Value, 2);
                Assert.False(state.Item2.IsAuto);
            }
            finally
            {
                module.Shutdown();
            }
            // Shutdown must report Off even though the camera was only suspended, not disabled.
            Assert.Equal(CameraStatus.Off, status);
        }

        [Fact]
        public void TogglingAutoKeepsTheValueSetOnTheDevice()
        {
            var enable = new BehaviorSubject<bool>(true);
            var module = new CaptureModule(enable, new BehaviorSubject<bool>(false), new MemoryLogger(), null, IntPtr.Zero);
            try
            {
                module.SetCameraProperty(DeviceProperty.Contrast, 0.25);
                module.SetCameraPropertyIsAuto(DeviceProperty.Contrast, false);
                // Disabling and re-enabling restarts the camera; the value set on the device must
                // survive the restart.
                enable.OnNext(false);
                enable.OnNext(true);
                // Wait would block unless the change stream replays the current state to a
                // subscriber that joins late.
                var state = module.GetCameraPropertyChanges().FirstAsync(x => x.Item1 == DeviceProperty.Contrast).Wait();
                Assert.Equal(0.25, state.Item2.Value, 2);
            }
            finally
            {
                module.Shutdown();
            }
        }

        [Fact]
        public void AFailedReadOfTheLiveFrameStillLetsItBeReplaced()
        {
            var buffer = new LiveFrameBuffer();
            // A read that throws must still release the buffer's in-use mark, or the replace below
            // would return false.
            Assert.Throws<InvalidOperationException>(() => buffer.WithLatest(x => { throw new InvalidOperationException(); }));
            Assert.True(buffer.ReplaceIfNotInUse(() => new Bitmap(1, 1)));
        }

        [Fact]
        public void UnsubscribingFromASampledStreamLetsGoOfTheSource()
        {
            var source = new Subject<Bitmap>();
            // The subscription is disposed at once; the source must be left with no observers.
            source.SampleDisposable(TimeSpan.Zero).Subscribe(x => x.Dispose()).Dispose();
            Assert.False(source.HasObservers);
        }

        [Fact]
        public void UnsubscribingFromAFilteredStreamLetsGoOfTheSource()
        {
            var source = new Subject<Bitmap>();
            source.WhereDisposable(x => true).Subscribe(x => x.Dispose()).Dispose();
            Assert.False(source.HasObservers);
        }

        [Fact]
        public void ASampledStreamPassesOnCompletionAndErrors()
        {
            var completing = new Subject<Bitmap>();
            var failing = new Subject<Bitmap>();
            bool completed = false;
            Exception error = null;
            // Each item is a bitmap, so the subscriber disposes it.
            completing.SampleDisposable(TimeSpan.Zero).Subscribe(x => x.Dispose(), () => completed = true);
            failing.SampleDisposable(TimeSpan.Zero).Subscribe(x => x.Dispose(), e => error = e);
            completing.OnCompleted();
            failing.OnError(new InvalidOperationException());
            Assert.True(completed);
            Assert.IsType<InvalidOperationException>(error);
        }
    }
}
