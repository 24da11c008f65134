/*
 * Puts a capture in progress and a file already on disk behind one interface for duration and
 * level summary. RecordingFile receives buffers from the device listener and writes them to a wave
 * file created on the first buffer. From the byte count it derives its length, raising
 * LengthChanged on every buffer, and it cuts the data into blocks of one summary slot each,
 * storing each block's peak as a byte. StoredFile opens its file through a one-clip AudioMix and
 * computes summary peaks on demand from the mix's 32-bit float output. SampleAggregator holds the
 * peak search both use.
 */
using AudioLib.AudioDevices;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AudioLib
{
    public delegate void LengthChanged(String filename, TimeSpan length);

    internal abstract class AudioFile : IDisposable
    {
        public string Filename { get; private set; }

        /// <summary>
        /// Resolution of the level summary: 1600 entries per second of audio, so one entry covers
        /// 0.000625 s.
        /// </summary>
        public const double SummaryPixelsPerSecond = 1600;

        public AudioFile(string filename)
        {
            Filename = filename;
        }

        public virtual void Dispose()
        {
        }

        public abstract Option<TimeSpan> GetDuration();

        /// <summary>
        /// Returns a peak level scaled to 0..255 for one summary slot; slot i starts at i /
        /// SummaryPixelsPerSecond seconds.
        /// </summary>
        protected abstract byte GetSummaryEntry(int index);
    }

    class RecordingFile : AudioFile
    {
        public event LengthChanged LengthChanged;

        /// <summary>
        /// Stays null until the first buffer arrives, because the wave format is only known from
        /// the listener callback; Dispose closes it only when it was opened.
        /// </summary>
        WaveFileWriter writer;
        string filename;
        long totalBytesRecorded;
        TimeSpan recordingLength;
        IDisposable listener;
        List<byte> summary = new List<byte>();
        /// <summary>
        /// Carries bytes that do not yet fill a whole summary block over to the next buffer.
        /// </summary>
        PipeStream summaryDataPipe = new PipeStream();

        public RecordingFile(string filename, Devices devices, int deviceIndex)
            : base(filename)
        {
            this.filename = filename;
            this.listener = devices.StartListening(deviceIndex, WaveDataAvailable);
        }

        public override void Dispose()
        {
            if (listener != null)
            {
                // Callbacks are stopped before the writer closes, so WaveDataAvailable cannot
                // reach the writer after it is gone.
                this.listener.Dispose();
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
                // Clearing the listener makes a repeated Dispose do nothing.
                writer = null;
                listener = null;
            }
            base.Dispose();
        }

        public override Option<TimeSpan> GetDuration()
        {
            return new Some<TimeSpan>(this.recordingLength);
        }

        /// <summary>
        /// Slots past the recorded data return 0, the silent level, instead of throwing.
        /// </summary>
        protected override byte GetSummaryEntry(int index)
        {
            if (index >= 0 && index < summary.Count)
            {
                return summary[index];
            }
            else
            {
                return 0;
            }
        }

        private void WaveDataAvailable(WaveFormat format, WaveInEventArgs e)
        {
            if (writer == null)
            {
                // FileMode.Create truncates any existing file at the path.
                Stream stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                writer = new WaveFileWriter(stream, format);
            }

            writer.WriteData(e.Buffer, 0, e.BytesRecorded);

            totalBytesRecorded += e.BytesRecorded;

            // Example: 88200 bytes recorded at 88200 average bytes per second, as in 44.1 kHz mono
            // 16-bit, gives 1.0 s.
            double recordingDurationSeconds = (double)totalBytesRecorded / (double)format.AverageBytesPerSecond;
            recordingLength = TimeSpan.FromSeconds(recordingDurationSeconds);
            if (LengthChanged != null)
            {
                LengthChanged(filename, recordingLength);
            }

            summaryDataPipe.Write(e.Buffer, 0, e.BytesRecorded);

            // Example: 88200 bytes per second / 1600 = 55.125, truncated to 55 bytes and rounded
            // down to whole frames, 54 bytes per summary entry.
            long summaryBlockSize = (long)(format.AverageBytesPerSecond / SummaryPixelsPerSecond);
            summaryBlockSize -= summaryBlockSize % format.BlockAlign;
            while (summaryDataPipe.Length >= summaryBlockSize)
            {
                byte[] summaryBuffer = new byte[summaryBlockSize];
                summaryDataPipe.Read(summaryBuffer, 0, summaryBuffer.Length);
                // Samples are decoded as little-endian 16-bit values, giving a peak in 0..1 that
                // is scaled to 0..255; a peak of 0.5 stores 127.
                double summarySample = SampleAggregator.GetMaxSample(summaryBuffer, format.BitsPerSample / 8, typeof(short));
                summary.Add((byte)(summarySample * 255));
            }
        }
    }

    class StoredFile : AudioFile
    {
        /// <summary>
        /// The one-clip mix decodes the file; stream is its 32-bit float output, which is read by
        /// position when summary entries are requested.
        /// </summary>
        AudioMix audioMix;
        Stream stream;
        /// <summary>
        /// Sized to 1600 entries per second of duration; an entry of 0 is treated as not yet
        /// computed.
        /// </summary>
        byte[] summary;
        Option<TimeSpan> totalDuration;

        public StoredFile(string filename) : base(filename)
        {
            totalDuration = AudioFileInspector.GetDuration(filename);
            // An unreadable file gets zero length, so the clip and the summary are both empty
            // instead of construction failing.
            TimeSpan durationSpan = totalDuration.IsSome ? totalDuration.Value : TimeSpan.Zero;
            AudioClip c = new AudioClip()
            {
                Filename = filename,
                SourceLength = durationSpan,
                SourceOffset = TimeSpan.Zero,
                Volume = 1,
                StartTime = TimeSpan.Zero
            };

            var l = new List<AudioClip>();
            l.Add(c);
            audioMix = new AudioMix(l);

            // This is the mixer itself, so every summary read moves the mix position.
            this.stream = audioMix.Get32BitStream();

            // Example: 2.5 s gives 4000 entries; fractions are truncated.
            int summarySize = (int)(SummaryPixelsPerSecond * durationSpan.TotalSeconds);
            this.summary = new byte[summarySize];
        }

        public override void Dispose()
        {
            audioMix.Dispose();
            base.Dispose();
        }

        public override Option<TimeSpan> GetDuration()
        {
            return this.totalDuration;
        }

        protected override byte GetSummaryEntry(int index)
        {
            byte ret = summary[index];
            if (ret == 0)
            {
                // Slot 1600 starts at 1.0 s, and len is one slot width, 1 / 1600 s.
                TimeSpan pos = TimeSpan.FromSeconds((double)index / SummaryPixelsPerSecond);
                TimeSpan len = TimeSpan.FromSeconds(.000625);

                // The arguments describe the mixer output as 4-byte float samples in 2 channels.
                ret = (byte)(SampleAggregator.GetMaxSample(stream, pos, len, 4, 2, audioMix.BytesPerSecond, typeof(float)) * 255);

                if (ret == 0)
                {
                    // Silence is reported as 1, so a computed result is never 0.
                    ret = 1;
                }                
            }
            return ret;
        }
    }

    static class SampleAggregator
    {
        /// <summary>
        /// Reads the stretch from position to position plus sampleLength and returns its largest
        /// absolute sample.
        /// </summary>
        public static double GetMaxSample(Stream stream, TimeSpan position, TimeSpan sampleLength, int bytesPerSample, int nChannels, int bytesPerSecond, Type type)
        {
            // an approximation: find an appropriate block of data from the 
            // mix stream and choose the maximum level in it. This'll either be 
            // inaccurately small or large and inaccurately high frequency
            // for picking out the heights and densities of the correct samples.

            int blockAlign = bytesPerSample * nChannels;

            long startByte = (long)(position.TotalSeconds * bytesPerSecond);
            // Start and length are both rounded down to whole frames; with 4-byte stereo floats
            // blockAlign is 8, so byte 100 becomes 96.
            startByte -= startByte % blockAlign;
            stream.Seek(startByte, SeekOrigin.Begin);

            long lengthBytes = (long)(sampleLength.TotalSeconds * bytesPerSecond);
            byte[] buffer = new byte[lengthBytes - lengthBytes % blockAlign];
            // Near the end of the stream Read can return fewer bytes; the unfilled tail of the
            // buffer stays zero and so cannot raise the peak.
            stream.Read(buffer, 0, buffer.Length);

            return GetMaxSample(buffer, bytesPerSample, type);
        }

        public static double GetMaxSample(byte[] buffer, int bytesPerSample, Type type)
        {
            // Only short and float layouts are supported; any other type throws before the loop.
            if (type != typeof(short) && type != typeof(float))
            {
                throw new ArgumentException("Unexpected wave sample type " + type.ToString());
            }
            float maxSample = 0;
            // The bound stops before a partial trailing sample: a 5-byte buffer with 2-byte
            // samples reads bytes 0 to 3.
            for (int b = 0; b <= buffer.Length - bytesPerSample; b += bytesPerSample)
            {
                float buffSample = 0;
                if (type == typeof(short))
                {
                    // Little-endian 16-bit, low byte first; dividing by 32768 maps -32768 to a
                    // level of 1.0.
                    buffSample = Math.Abs((short)((buffer[b + 1] << 8) | buffer[b]) / 32768f);
                }
                else if (type == typeof(float))
                {
                    // Reads 4 bytes at b, so the float case needs bytesPerSample of 4 to stay
                    // inside the buffer.
                    buffSample = Math.Abs(BitConverter.ToSingle(buffer, b));
                }
                
                maxSample = Math.Max(maxSample, buffSample);
            }
            return maxSample;
        }
    }
}
