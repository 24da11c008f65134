/*
 * Records one device into a WAV file at the recording resource's path, keeping the resource's
 * Duration and waveform SummaryData current as buffers arrive. The device callback
 * WaveDataAvailable does all the work. The writer is created on the first buffer because the
 * WaveFormat is only known then. Dispose stops the listener before closing the writer.
 */
using System;
using AudioLib;
using NAudio.Wave;
using System.IO;
using AudioLib.AudioDevices;
using ICanAnimate2.ReactiveModel;
using System.Windows;

namespace ICanAnimate2.Model
{
    public class AudioRecorder : IDisposable
    {
        RecordingAudioProjectResource recordingResource;
        long totalBytesRecorded = 0;
        WaveFileWriter writer;
        /// <summary>
        /// Carries raw bytes over between callbacks, so summary entries come from fixed-size chunks
        /// whatever size the device buffers are.
        /// </summary>
        PipeStream summaryDataPipe = new PipeStream();
        IDisposable deviceListener;

        public AudioRecorder(Devices devices, int deviceIndex, RecordingAudioProjectResource recordingResource)
        {
            this.recordingResource = recordingResource;

            deviceListener = devices.StartListening(deviceIndex, WaveDataAvailable);
        }

        public void Dispose()
        {
            deviceListener.Dispose();
            if (writer != null)
            {
                writer.Dispose();
            }
        }

        void WaveDataAvailable(WaveFormat format, WaveInEventArgs e)
        {
            if (writer == null)
            {
                var outStream = new FileStream(
                    recordingResource.AbsolutePath,
                    FileMode.Create, FileAccess.ReadWrite);

                writer = new WaveFileWriter(outStream, format);
            }

            writer.WriteData(e.Buffer, 0, e.BytesRecorded);

            totalBytesRecorded += e.BytesRecorded;
            // Duration comes from bytes written so far; 352800 bytes at 176400 bytes per second
            // gives 2 s.
            double secondsInFile = (double)totalBytesRecorded / (double)format.AverageBytesPerSecond;
            recordingResource.Duration.Current = TimeSpan.FromSeconds(secondsInFile);

            summaryDataPipe.Write(e.Buffer, 0, e.BytesRecorded);

            long bytesPerSample = format.BitsPerSample / 8 * format.Channels;

            // One summary byte per chunk: at 176400 bytes per second and 1600 entries per second
            // this is 110.25, truncated to 110 before AlignUp to the frame size.
            long summaryBytes = (long)(format.AverageBytesPerSecond / AudioSummaryCache.WaveSummaryPixelsPerSecond);

            summaryBytes = SampleAggregator.AlignUp(summaryBytes, bytesPerSample);

            while (summaryDataPipe.Length >= summaryBytes)
            {
                var data = new byte[summaryBytes];
                summaryDataPipe.Read(data, 0, data.Length);

                double sample = SampleAggregator.GetMaxSample(data, format.BitsPerSample / 8, typeof(Int16));

                // Bytes left over that are shorter than a chunk stay in the pipe until the next
                // callback.
                recordingResource.SummaryData.Add((byte)(sample * 255));
            }
        }
    }
}
