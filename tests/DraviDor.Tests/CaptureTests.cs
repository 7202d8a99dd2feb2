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
            var module = new CaptureModule(enable, suspend, new MemoryLogger(), sample =>
            {
                var bmp = new Bitmap(sample.MediaWidth, sample.MediaHeight, PixelFormat.Format24bppRgb);
                sample.CopyTo(bmp);
                if (buffer.ReplaceIfNotInUse(() => bmp))
                {
                    Interlocked.Increment(ref frames);
                }
            }, IntPtr.Zero);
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
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    using (var latest = buffer.CloneLatest())
                        return latest.GetPixel(latest.Width / 2, latest.Height / 2) != first;
                }, TimeSpan.FromSeconds(10)));

                suspend.OnNext(true);
                Thread.Sleep(200);
                int suspendedAt = frames;
                Thread.Sleep(300);
                Assert.Equal(suspendedAt, frames);

                var changes = new List<Tuple<DeviceProperty, CameraPropertyState>>();
                module.GetCameraPropertyChanges().Subscribe(changes.Add);
                var property = module.GetSupportedCameraProperties().FirstAsync().Wait().First().Item1;
                module.SetCameraProperty(property, 0.25);
                var state = changes.Last(x => x.Item1 == property);
                Assert.Equal(0.25, state.Item2.Value, 2);
                Assert.False(state.Item2.IsAuto);
            }
            finally
            {
                module.Shutdown();
            }
            Assert.Equal(CameraStatus.Off, status);
        }
    }
}
