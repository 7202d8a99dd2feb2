/*
 * Draws a waveform into pixel columns xStart through xEnd-1 of a bitmap, one vertical line per
 * column, centred on the bitmap's middle row. The time for each column starts at startPosition and
 * advances by 1/pixelsPerSecond. That time is turned into an index into a summary sampled at
 * WaveSummaryPixelsPerSecond, and getSummaryEntry returns a 0-255 amplitude for it.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DraviDor.NewAudio {
    public static class WaveformRendering {
        private static readonly Color WaveformColor = Color.FromArgb(64, 20, 71);

        public static void FillWaveformBitmap(Bitmap bitmap, int xStart, int xEnd, TimeSpan startPosition, double pixelsPerSecond, Func<int, byte> getSummaryEntry) {
            using (var graphics = Graphics.FromImage(bitmap))
            using (var pen = new Pen(WaveformColor, 1.0f)) {
                // SourceCopy makes Clear replace every pixel of the whole bitmap with transparent
                // ones, not just the xStart..xEnd range. SourceOver is then restored for drawing.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.Clear(Color.Transparent);
                graphics.CompositingMode = CompositingMode.SourceOver;
                var t = startPosition;
                var dt = TimeSpan.FromSeconds(1.0 / pixelsPerSecond);
                for (int x = xStart; x < xEnd; x++) {
                    // The cast truncates. For example, if the summary rate were 100 per second, t
                    // = 2.537 s would read entry 253.
                    var summaryIndex = (int)(Model.AudioSummaryCache.WaveSummaryPixelsPerSecond * t.TotalSeconds);
                    // halfHeight is half the line height. Entry 255 on a 100-pixel bitmap gives 25500 / 255
                    // / 2 = 50, spanning the full height.
                    var halfHeight = (int)getSummaryEntry(summaryIndex) * bitmap.Height / 255 / 2;
                    var yCenter = bitmap.Height / 2;
                    if (halfHeight >= 1) {
                        graphics.DrawLine(pen, x, yCenter - halfHeight, x, yCenter + halfHeight);
                    } else {
                        // Quiet or silent samples still get a 2-pixel stub, so the waveform never
                        // has gaps.
                        graphics.DrawLine(pen, x, yCenter - 1, x, yCenter);
                    }
                    t += dt;
                }
            }
        }
    }
}
