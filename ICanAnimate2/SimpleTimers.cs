using System;
using System.Threading;
using System.Windows.Threading;

namespace ICanAnimate2
{
    /// <summary>
    /// Timers on the calling thread's dispatcher, so their callbacks may touch the views. Each
    /// one stops when its lifetime is cancelled.
    /// </summary>
    public static class SimpleTimers
    {
        /// <summary>
        /// Calls onFrame every interval until lifetime is cancelled; with immediateTick also once
        /// as soon as the dispatcher runs again, after this call has returned.
        /// </summary>
        public static void Every(CancellationToken lifetime, TimeSpan interval, bool immediateTick, Action onFrame)
        {
            if (onFrame == null) throw new ArgumentNullException("onFrame");
            if (lifetime.IsCancellationRequested) return;

            var timer = new DispatcherTimer { Interval = interval };
            Action tick = () =>
            {
                // A tick already queued when lifetime ends is dropped.
                if (!lifetime.IsCancellationRequested) onFrame();
            };
            timer.Tick += (s, e) => tick();
            lifetime.Register(timer.Stop);
            timer.Start();

            if (immediateTick) timer.Dispatcher.BeginInvoke(DispatcherPriority.Normal, tick);
        }

        /// <summary>
        /// Calls onFrame once with a lifetime that ends after duration, or with lifetime if that
        /// ends first.
        /// </summary>
        public static void For(CancellationToken lifetime, TimeSpan duration, Action<CancellationToken> onFrame)
        {
            if (onFrame == null) throw new ArgumentNullException("onFrame");

            var innerLifetimeSrc = CancellationTokenSource.CreateLinkedTokenSource(lifetime);
            var timer = new DispatcherTimer { Interval = duration };
            timer.Tick += (s, e) => innerLifetimeSrc.Cancel();
            innerLifetimeSrc.Token.Register(timer.Stop);
            if (!innerLifetimeSrc.IsCancellationRequested) timer.Start();

            onFrame(innerLifetimeSrc.Token);
        }
    }
}
