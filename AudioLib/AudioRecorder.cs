/*
 * Captures mono 44.1 kHz audio from one input device from construction until Dispose and reports
 * the peak level of every buffer through SignalVolume. Between StartRecording and StopRecording
 * the buffers are also written to a wave file and to an in-memory copy, and RecordingLength is
 * recomputed from the byte count. GetMaxSample reads peaks back from that in-memory copy. Because
 * capture runs whether or not a recording is open, the level meter keeps working before and after
 * a recording.
 */
using System;
using System.Linq;

namespace AudioLib
{
    using NAudio.Wave;
    using System.IO;

    public class AudioRecorder : IDisposable
    {
        WaveIn waveInStream;
        WaveFileWriter writer;
        MemoryStream cachedCopy;
        long totalBytesRecorded;
        bool isRecording = false;
        double signalVolume = 0;
        TimeSpan recordingLength;

        public event EventHandler SignalVolumeChanged, RecordingLengthChanged;

        public AudioRecorder(int deviceIndex)
        {
            waveInStream = new WaveIn();
            waveInStream.DeviceNumber = deviceIndex;
            // Mono 44.1 kHz; this constructor gives 16-bit samples, which the two-byte decoding
            // below relies on.
            waveInStream.WaveFormat = new WaveFormat(44100, 1);            
            waveInStream.DataAvailable += new EventHandler<WaveInEventArgs>(waveInStream_DataAvailable);
            // Capture starts immediately, so level events begin before any file is opened.
            waveInStream.StartRecording();
        }

        public void Dispose()
        {
            try
            {
                //this is key to the no-clicking-on-start behavior
                //i suspect it allows it to flush samples into the buffer, so
                //it doesn't contain random ambient noise when we open the stream
                waveInStream.StopRecording();
                waveInStream.Dispose();
            }
            catch
            {
            }
            // Closes an open recording, so its wave file is completed and released.
            StopRecording();
            waveInStream = null;
        }

        public void StartRecording(string filename)
        {
            // A second call while already recording is ignored, and the first file keeps receiving
            // data.
            if (!isRecording)
            {
                // FileMode.Create overwrites an existing file at the path.
                writer = new WaveFileWriter(new FileStream(filename, FileMode.Create, FileAccess.Write), waveInStream.WaveFormat);
                // Holds the same bytes as the file so peaks can be read back without reopening it.
                cachedCopy = new MemoryStream();

                totalBytesRecorded = 0;
                isRecording = true;
            }
        }

        public void StopRecording()
        {
            if (isRecording)
            {
                isRecording = false;
                // Closing completes the wave file; cachedCopy is kept so GetMaxSample still works
                // after the recording stops.
                writer.Close();
                writer = null;
            }
        }

        public double GetMaxSample(TimeSpan position, TimeSpan sampleLength)
        {
            //this method is hella hacked together
            const int bytesPerSample = 2;
            // Before any recording there is nothing cached, and the level is silence.
            if (cachedCopy == null)
                return 0;
            // Example: 0.5 s at 88200 bytes per second is byte 44100; an odd result would be
            // rounded down to stay on a sample boundary.
            long startByte = (long)(position.TotalSeconds * waveInStream.WaveFormat.AverageBytesPerSecond);
            startByte -= startByte % (bytesPerSample);
            cachedCopy.Seek(startByte, SeekOrigin.Begin);

            long lengthBytes = (long)(sampleLength.TotalSeconds * waveInStream.WaveFormat.AverageBytesPerSecond);

            byte[] buffer = new byte[lengthBytes - lengthBytes % bytesPerSample];


            cachedCopy.Read(buffer, 0, buffer.Length);
            double maxSample = 0;
            for (int b = 0; b < buffer.Length; b += bytesPerSample)
            {
                float buffSample = (short)((buffer[b + 1] << 8) | buffer[b]) / 32768f;
                maxSample = Math.Max(maxSample, Math.Abs(buffSample));
            }

            // Moves back to the end so that buffers arriving later are appended after the data
            // already cached.
            cachedCopy.Seek(0, SeekOrigin.End);

            return maxSample;
        }

        private void waveInStream_DataAvailable(object sender, WaveInEventArgs e)
        {
            // File, cache and length are only updated while recording; the level below is computed
            // for every buffer.
            if (isRecording)
            {
                writer.WriteData(e.Buffer, 0, e.BytesRecorded);
                cachedCopy.Write(e.Buffer, 0, e.BytesRecorded);

                totalBytesRecorded += e.BytesRecorded;

                // Example: 44100 bytes at 88200 bytes per second is 0.5 s.
                double recordingDurationSeconds = totalBytesRecorded / (double)(waveInStream.WaveFormat.AverageBytesPerSecond);
                RecordingLength = TimeSpan.FromSeconds(recordingDurationSeconds);
            }

            //update signal line
            double max = 0;
            // Each pair of bytes is one little-endian 16-bit sample; the peak of its absolute
            // value, between 0 and 1, becomes the signal level.
            for (int b = 0; b < e.BytesRecorded; b += 2)
            {
                float buffSample = (short)((e.Buffer[b + 1] << 8) | e.Buffer[b]) / 32768f;
                max = Math.Max(max, Math.Abs(buffSample));
            }
            SignalVolume = max;

            max = 0;
        }

        public double SignalVolume
        {
            get
            {
                return this.signalVolume;
            }
            set
            {
                this.signalVolume = value;
                // Fires on every set, even when the value is unchanged, with null event args.
                if (SignalVolumeChanged != null)
                    SignalVolumeChanged(this, null);
            }
        }

        public TimeSpan RecordingLength
        {
            get
            {
                return this.recordingLength;
            }
            set
            {
                this.recordingLength = value;
                // Raised once per recorded buffer, because the capture handler sets this on every
                // buffer while recording.
                if (RecordingLengthChanged != null)
                    RecordingLengthChanged(this, null);
            }
        }

    }
}
