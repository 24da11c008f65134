/*
 * Plays one mp3 or wav stream on a WaveOut player until a cancellation token fires. The stream is
 * parsed without requiring a fixed format; when parsing fails nothing plays, but the cancellation
 * cleanup is still registered. onStopped is wired to the player's PlaybackStopped event, and
 * cancelling stops the player, then disposes it and the parsed stream.
 */
using System;
using System.IO;
using System.Threading;

namespace AudioLib
{
    using global::NAudio.Wave;

    public static class AudioPlaybackSession
    {
        public static void StartPlayback(CancellationToken lifetime, Stream singleFileStream, bool isWav, Action onStopped)
        {
            if (singleFileStream == null)
                throw new ArgumentNullException("singleFileStream");
            if (onStopped == null)
                throw new ArgumentNullException("onStopped");

            // Passing false accepts wav data at its own rate and bit depth, only reducing float to
            // 16-bit.
            var streamOption = isWav ? StreamParsing.GetWavStream(singleFileStream, false) : StreamParsing.GetMp3Stream(singleFileStream);

            var wavePlayer = new WaveOut();
            wavePlayer.PlaybackStopped += (s, e) =>
            {
                onStopped();
            };

            Stream stream = null;
            if (streamOption.IsSome)
            {
                stream = streamOption.Value;
                wavePlayer.Init(streamOption.Value);
                wavePlayer.Play();
            }

            // If the token is already cancelled, Register runs this cleanup at once on the calling
            // thread.
            lifetime.Register(() =>
            {
                try
                {
                    wavePlayer.Stop();
                }
                catch
                {
                    //already stopped
                }
                wavePlayer.Dispose();
                if (stream != null)
                    stream.Dispose();
            });
        }
    }
}
