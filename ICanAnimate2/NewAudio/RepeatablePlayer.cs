/*
 * Wraps one audio resource in a player that tracks whether it is playing. Play restarts playback
 * if it is already running. Each playback session is bound to a cancellation token, so Stop or a
 * restart disposes the open stream.
 */
using System;
using System.Threading;
using System.IO;
using Transitionals;
using System.Windows;
using ICanAnimate2.NewAudio;
using AudioLib;
using ICanAnimate2.ReactiveModel;
using ICanAnimate2.Model;

namespace ICanAnimate2.NewAudio
{
    /// <summary>
    /// Plays the audio resource; playing again restarts it, and Stop cancels the current playback.
    /// </summary>
    public class RepeatablePlayer
    {
        private readonly AudioProjectResource source;

        private readonly Value<bool> isPlaying = new Value<bool>(false);
        /// <summary>
        /// Stands for the current session; cancelling it ends playback and disposes that session's
        /// stream.
        /// </summary>
        private CancellationTokenSource playbackSessionLifetime = new CancellationTokenSource();

        public RepeatablePlayer(AudioProjectResource source)
        {
            this.source = source;
        }

        public IValueRead<bool> IsPlaying
        {
            get { return isPlaying; }
        }

        public void Play() {
            if (isPlaying.Current) {
                Stop();
            }
            
            var stream = source.OpenStream();
            // Closing the stream is left to the token, so it happens on cancel rather than here.
            playbackSessionLifetime.Token.Register(stream.Dispose);

            // The comparison ignores case, so ".WAV" counts as a wav file.
            bool isWav = Path.GetExtension(source.RelativePath).ToLower() == ".wav";
            isPlaying.Current = true;

            AudioPlaybackSession.StartPlayback(playbackSessionLifetime.Token, stream, isWav, () => {
                // Playback finishing on its own clears the flag without going through Stop.
                isPlaying.Current = false;
            });
        }

        public void Stop() {
            if (isPlaying.Current) {
                playbackSessionLifetime.Cancel();
                // A cancelled source stays cancelled, so a fresh one is needed or the next Play
                // would start under an already-cancelled token.
                playbackSessionLifetime = new CancellationTokenSource();
                isPlaying.Current = false;
            }
        }
    }
}
