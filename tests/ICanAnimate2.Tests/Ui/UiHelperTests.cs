using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using Xunit;

namespace ICanAnimate2.Tests.Ui
{
    public class UiHelperTests
    {
        /// <summary>
        /// Runs the current thread's dispatcher for the given time, so its timers tick.
        /// </summary>
        static void PumpFor(TimeSpan time)
        {
            var frame = new DispatcherFrame();
            var end = new DispatcherTimer { Interval = time };
            end.Tick += (s, e) => { end.Stop(); frame.Continue = false; };
            end.Start();
            Dispatcher.PushFrame(frame);
        }

        [Fact]
        public void EveryTicksOnTheDispatcherFromRightAfterTheCallUntilItsLifetimeIsCancelled()
        {
            var lifetime = new CancellationTokenSource();
            int ticks = 0;

            SimpleTimers.Every(lifetime.Token, TimeSpan.FromMilliseconds(10), true, () =>
            {
                if (++ticks == 3) lifetime.Cancel();
            });
            // The immediate tick comes after the call, as PlaybackSession's callers expect.
            Assert.Equal(0, ticks);

            PumpFor(TimeSpan.FromMilliseconds(300));
            Assert.Equal(3, ticks);
        }

        [Fact]
        public void PlaybackSessionRendersTheFirstFrameOnItsFirstTick()
        {
            var lifetime = new CancellationTokenSource();
            var renders = 0;

            new ICanAnimate2.Playback.PlaybackSession(lifetime.Token, TimeSpan.FromSeconds(10).Ticks, TimeSpan.FromSeconds(5).Ticks,
                onFrameRender: offset => renders++, onEnd: () => { });
            PumpFor(TimeSpan.FromMilliseconds(100));
            lifetime.Cancel();

            Assert.Equal(1, renders);
        }

        [Fact]
        public void ListenAttachesTheHandlerUntilItsLifetimeIsCancelled()
        {
            var collection = new ObservableCollection<int>();
            var lifetime = new CancellationTokenSource();
            int changes = 0;

            EventObserver.Listen<System.Collections.Specialized.NotifyCollectionChangedEventHandler, System.Collections.Specialized.NotifyCollectionChangedEventArgs>(lifetime.Token,
                adder: h => collection.CollectionChanged += h,
                remover: h => collection.CollectionChanged -= h,
                handler: args => changes++);

            collection.Add(1);
            lifetime.Cancel();
            collection.Add(2);

            Assert.Equal(1, changes);
        }

        class Selection
        {
            public event EventHandler SelectedIndicesChanged;

            public void Change()
            {
                if (SelectedIndicesChanged != null) SelectedIndicesChanged(this, null);
            }
        }

        [Fact]
        public void ListenByEventNameAttachesTheHandlerUntilItsLifetimeIsCancelled()
        {
            var selection = new Selection();
            var lifetime = new CancellationTokenSource();
            int changes = 0;

            EventObserver.Listen(lifetime.Token, selection, "SelectedIndicesChanged", (EventArgs args) => changes++);

            selection.Change();
            lifetime.Cancel();
            selection.Change();

            Assert.Equal(1, changes);
        }
    }
}
