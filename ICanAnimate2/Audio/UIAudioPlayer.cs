using System;
using System.Threading;
using System.Windows;
using AudioLib;

namespace ICanAnimate2.Audio
{
    /// <summary>
    /// Plays short interface sounds (wav resources of the program) for at most a given time.
    /// </summary>
    public class UIAudioPlayer
    {
        /// <summary>
        /// packUri names a wav resource, e.g. "/Audio/Clips/Capture.wav". Playback is stopped
        /// after maxDuration.
        /// </summary>
        public void Play(string packUri, TimeSpan maxDuration)
        {
            var stream = Application.GetResourceStream(new Uri(packUri, UriKind.RelativeOrAbsolute)).Stream;

            SimpleTimers.For(CancellationToken.None, maxDuration, playLifetime =>
                AudioPlaybackSession.StartPlayback(playLifetime, stream, true, () => { }));
        }
    }
}
