/*
 * Reduces 24-bit PCM to 16-bit PCM of the same rate and channel count by keeping the two high
 * bytes of every little-endian sample. Positions and lengths are scaled by 2/3 to the 16-bit data.
 */
using System;

namespace AudioLib
{
    using global::NAudio.Wave;

    public class Wave24To16Stream : WaveStream
    {
        WaveStream sourceStream;
        WaveFormat waveFormat;
        byte[] sourceBuffer = new byte[0];

        public Wave24To16Stream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
            this.waveFormat = new WaveFormat(sourceStream.WaveFormat.SampleRate, 16, sourceStream.WaveFormat.Channels);
        }

        public override WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        public override long Length
        {
            get { return sourceStream.Length / 3 * 2; }
        }

        public override long Position
        {
            get { return sourceStream.Position / 3 * 2; }
            set { sourceStream.Position = value / 2 * 3; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int sourceCount = count / 2 * 3;
            if (sourceBuffer.Length < sourceCount)
            {
                sourceBuffer = new byte[sourceCount];
            }
            int samples = sourceStream.Read(sourceBuffer, 0, sourceCount) / 3;
            for (int i = 0; i < samples; i++)
            {
                buffer[offset + i * 2] = sourceBuffer[i * 3 + 1];
                buffer[offset + i * 2 + 1] = sourceBuffer[i * 3 + 2];
            }
            return samples * 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && sourceStream != null)
            {
                sourceStream.Dispose();
                sourceStream = null;
            }
            base.Dispose(disposing);
        }
    }
}
