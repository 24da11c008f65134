/*
 * Drives frame timing for one playback run. A stopwatch is polled every 30 ms, and onFrameRender
 * gets the elapsed ticks only when that time enters a new frame. Once elapsed time reaches the
 * duration, onEnd is called a single time.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ICanAnimate2.Playback
{
    public class PlaybackSession
    {
        private Stopwatch stopwatch = new Stopwatch();

        private static readonly TimeSpan TimerInterval = TimeSpan.FromMilliseconds(30);

        private long durationTicks;
        private long ticksPerFrame;

        private long lastTimerTicks;
        private long lastRenderTicks;

        private bool hasEnded = false;

        public PlaybackSession(CancellationToken lifetime, long durationTicks, long ticksPerFrame, Action<long> onFrameRender, Action onEnd)
        {
            if(onFrameRender == null) { throw new ArgumentNullException("onFrameRender"); }
            if(onEnd == null) { throw new ArgumentNullException("onEnd"); }

            this.durationTicks = durationTicks;
            this.ticksPerFrame = ticksPerFrame;

            lastTimerTicks = 0;
            // One frame before the start, so the first tick renders frame 0.
            lastRenderTicks = -ticksPerFrame;

            stopwatch.Start();
            SimpleTimers.Every(lifetime, TimerInterval, immediateTick: true,
                onFrame: () =>
                {
                    // Once ended, later ticks do nothing, so onEnd runs at most once.
                    if(hasEnded) { return; }

                    var elapsedTicks = stopwatch.Elapsed.Ticks;

                    if (elapsedTicks >= durationTicks)
                    {
                        // we're done
                        hasEnded = true;

                        onEnd();
                    }
                    else
                    {
                        // Example at 833,333 ticks per frame: the start value gives frame -1. A
                        // tick at 0 ticks is frame 0 and renders, a tick at 300,000 is still frame
                        // 0 and skips, and one at 900,000 is frame 1 and renders. A tick landing
                        // two frames later renders once, skipping the frame between.
                        var currentRenderTicksFrame = elapsedTicks / ticksPerFrame;
                        var lastRenderTicksFrame = lastRenderTicks / ticksPerFrame;
                        if (currentRenderTicksFrame > lastRenderTicksFrame)
                        {
                            // okay, we need a full frame
                            onFrameRender(elapsedTicks);
                            lastRenderTicks = elapsedTicks;
                        }
                    }

                    lastTimerTicks = elapsedTicks;
                });
        }
    }

}
