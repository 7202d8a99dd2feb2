/*
 * Holds the most recent frame bitmap for several threads. Readers borrow it through WithLatest,
 * which counts active borrowers, and ReplaceIfNotInUse swaps in a new frame only when that count
 * is zero. This way a bitmap is never disposed while an action is using it. CloneLatest hands out
 * an independent copy taken under the lock.
 */
using System;
using System.Drawing;

namespace DraviDor.CaptureNew
{
    public class LiveFrameBuffer
    {
        private Bitmap latestSample;
        private int usageCount = 0;      // don't let us replace if we're borrowed

        public Bitmap CloneLatest()
        {
            lock (this)
            {
                return latestSample == null ? null : (Bitmap)latestSample.Clone();
            }
        }

        public void WithLatest(Action<Bitmap> action)
        {
            lock (this)
            {
                usageCount++;
            }

            try
            {
                // The action runs outside the lock and may receive null. The usage count alone
                // protects the bitmap during this call.
                action(latestSample);
            }
            finally
            {
                lock (this)
                {
                    usageCount--;
                }
            }
        }

        public bool ReplaceIfNotInUse(Func<Bitmap> getNewValue)
        {
            bool replaced = false;
            lock (this)
            {
                if (usageCount == 0)
                {
                    if (latestSample != null)
                    {
                        latestSample.Dispose();
                    }
                    // The producer callback runs only when replacement will happen. When the
                    // buffer is borrowed, no new bitmap is made and the frame is skipped.
                    latestSample = getNewValue();
                    replaced = true;
                }
            }

            return replaced;
        }
    }
}
