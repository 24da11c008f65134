using System;
using System.Threading;
using ICanAnimate2.Controllers.ClipsScreenCtrl;
using Xunit;

namespace ICanAnimate2.Tests.Screens
{
    public class ClipsPlaybackTests
    {
        [Fact]
        public void PositionRunsOnFromTheStartOffsetUntilStopped()
        {
            var playback = new PlaybackModel();
            var stops = 0;
            Assert.Null(playback.GetCurrentOffset());

            playback.Play(TimeSpan.FromSeconds(3), () => stops++);
            Thread.Sleep(100);
            var offset = playback.GetCurrentOffset().Value;
            Assert.InRange(offset, TimeSpan.FromSeconds(3.05), TimeSpan.FromSeconds(5));

            playback.Stop();
            Assert.Equal(1, stops);
            Assert.False(playback.IsPlaying);
            Assert.Null(playback.GetCurrentOffset());
        }

        [Fact]
        public void PlayingAgainEndsThePreviousSession()
        {
            var playback = new PlaybackModel();
            var firstStops = 0;
            playback.Play(TimeSpan.Zero, () => firstStops++);
            playback.Play(TimeSpan.FromSeconds(10), () => { });

            Assert.Equal(1, firstStops);
            Assert.InRange(playback.GetCurrentOffset().Value, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(12));
        }
    }
}
