/*
 * Drives timed playback from a stopwatch started in the constructor, which polls every 30 ms
 * through SimpleTimers.Every until lifetime is cancelled. On each poll, onFrameRender receives the
 * elapsed ticks whenever elapsed time has moved into a later frame, and onEnd fires once elapsed
 * reaches durationTicks.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace DraviDor.Playback {
	public class PlaybackSession {
		private static readonly TimeSpan TimerInterval = TimeSpan.FromMilliseconds(30);
		private Stopwatch stopwatch = new Stopwatch();
		private long durationTicks;
		private long ticksPerFrame;
		private long lastTimerTicks, lastRenderTicks;
		private bool hasEnded;
		
		public PlaybackSession(CancellationToken lifetime, long durationTicks, long ticksPerFrame, Action<long> onFrameRender, Action onEnd) {
			if (onFrameRender == null) { throw new ArgumentNullException("onFrameRender"); }
			if (onEnd == null) { throw new ArgumentNullException("onEnd"); }
			this.durationTicks = durationTicks;
			this.ticksPerFrame = ticksPerFrame;
			lastTimerTicks = 0;
			lastRenderTicks = 0;
			stopwatch.Start();
			SimpleTimers.Every(lifetime, TimerInterval, true, () => {
				// Once the end is reached, the timer keeps firing until lifetime is cancelled, and
				// this flag makes those later polls do nothing.
				if (hasEnded) { return; }
				// Get the current timing
				var currentTicks = stopwatch.Elapsed.Ticks;
				if (currentTicks >= durationTicks) {
					// End of animation
					hasEnded = true;
					onEnd();
				} else {
					// Check if we've moved the frame
					var currentFrame = currentTicks / ticksPerFrame;
					var lastFrame = lastRenderTicks / ticksPerFrame;
					if (currentFrame > lastFrame) {
						// We've hit a new frame boundary, re-render
						onFrameRender(currentTicks);
						lastRenderTicks = currentTicks;
					}
				}
				lastTimerTicks = currentTicks;
			});
		}
		
		
	}
}
