/*
 * Starts playback of stream-based clips from a timeline offset and returns a handle that stops it.
 * ConstructMixer supplies the mixer and a second disposable, and disposing the handle releases
 * both together with the player. Any failure while building or starting shows a message box and
 * returns a handle that does nothing.
 */
using System;
using System.Collections.Generic;


namespace AudioLib
{
    using global::NAudio.Wave;
    using System.IO;

    public static class MixPlayback
    {
        public static IDisposable Play(IEnumerable<MixClip> clips, TimeSpan offset)
        {

            try
            {
                var mixerTuple = PlaybackMixing.ConstructMixer(clips);
                SeekMixer(mixerTuple.Item1, offset);

                var wavePlayer = new WaveOut();
                wavePlayer.Init(mixerTuple.Item1);
                wavePlayer.Play();

                return new DelegateDisposable(() =>
                {
                    wavePlayer.Dispose();
                    mixerTuple.Item1.Dispose();
                    mixerTuple.Item2.Dispose();
                });
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("error opening audio device");
                return new DelegateDisposable(()=>{});
            }
        }

        private static void SeekMixer(WaveMixerStream32 mixer, TimeSpan offset)
        {
            long pos = (long)(offset.TotalSeconds * mixer.WaveFormat.AverageBytesPerSecond);
            long blockAlign = mixer.WaveFormat.BlockAlign;
            // Rounding down to a multiple of BlockAlign keeps the seek on a whole frame; 1003
            // bytes with an 8-byte frame becomes 1000.
            pos = (pos / blockAlign) * blockAlign;
            mixer.Seek(pos, SeekOrigin.Begin);

        }
    }
}
