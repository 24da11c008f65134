using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using AudioLib.AudioDevices;
using ICanAnimate2.Model;
using ICanAnimate2.ReactiveModel;
using NAudio.Wave;
using Xunit;

namespace ICanAnimate2.Tests.CaptureAudio
{
    public class AudioTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "captureaudio-" + Guid.NewGuid().ToString("N"));

        public AudioTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Devices that hand the listener the given buffers at once, as a microphone would.</summary>
        class BufferDevices : Devices
        {
            readonly WaveFormat format;
            readonly byte[][] buffers;
            public BufferDevices(WaveFormat format, params byte[][] buffers)
            {
                this.format = format;
                this.buffers = buffers;
            }

            public override IDisposable StartListening(int deviceIndex, Action<WaveFormat, WaveInEventArgs> listener)
            {
                foreach (var buffer in buffers)
                    listener(format, new WaveInEventArgs(buffer, buffer.Length));
                return new DelegateDisposable(() => { });
            }
        }

        static byte[] Constant16(int samples, short value)
        {
            return Enumerable.Repeat(value, samples).SelectMany(BitConverter.GetBytes).ToArray();
        }

        [Fact]
        public void SummaryCacheGivesThePeaksOfAWav()
        {
            // Half a second at 0.5 of full scale, then half a second at 0.25, 16-bit 44.1 kHz stereo.
            using (var writer = new WaveFileWriter(Path.Combine(dir, "tone.wav"), new WaveFormat(44100, 16, 2)))
            {
                writer.Write(Constant16(44100, 16384), 0, 88200);
                writer.Write(Constant16(44100, -8192), 0, 88200);
            }
            // Project's constructor makes its clip list, and Clip holds a WPF Color, which Mono
            // lacks: the project is made without it, with the members the cache reads.
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            typeof(Project).GetProperty("Folder").SetValue(project, dir);
            typeof(Project).GetProperty("ProjectId").SetValue(project, 7);
            typeof(Project).GetProperty("ImportedAudio").SetValue(project, new ReactiveList<AudioProjectResource>());
            project.ImportedAudio.Add(new AudioProjectResource(project, "tone.wav"));
            var cache = new AudioSummaryCache();
            var loaded = new ManualResetEventSlim();
            int validLength = -1;
            cache.ValidRangeChanged += (projectId, fileId, start, length) => { validLength = length; loaded.Set(); };

            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            try
            {
                cache.PokeFile(project, 0);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }

            Assert.True(loaded.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(1600, validLength);
            Assert.Equal(127, cache.GetWaveSummaryEntry(7, 0, 0));
            Assert.Equal(127, cache.GetWaveSummaryEntry(7, 0, 799));
            Assert.Equal(63, cache.GetWaveSummaryEntry(7, 0, 800));
            Assert.Equal(63, cache.GetWaveSummaryEntry(7, 0, 1599));
            Assert.Equal(0, cache.GetWaveSummaryEntry(7, 0, 1600));
        }

        [Fact]
        public void RecorderWritesTheWavWithItsDurationAndSummary()
        {
            var resource = new RecordingAudioProjectResource(null, Path.Combine(dir, "Recording 1.wav"));
            var format = new WaveFormat(44100, 1);
            // One second in two buffers of unequal size: 0.5 of full scale, then 0.25.
            var devices = new BufferDevices(format, Constant16(30000, 16384), Constant16(14100, 8192));

            using (new AudioRecorder(devices, 0, resource)) { }

            Assert.Equal(TimeSpan.FromSeconds(1), resource.Duration.Current);
            using (var reader = new WaveFileReader(resource.AbsolutePath))
            {
                Assert.Equal(TimeSpan.FromSeconds(1), reader.TotalTime);
                Assert.Equal(format, reader.WaveFormat);
            }
            // 56-byte blocks (28 samples): 30000 samples make 1071 blocks and a bit of the next.
            Assert.Equal(88200 / 56, resource.SummaryData.Count);
            Assert.All(resource.SummaryData.Take(1071), x => Assert.Equal(127, x));
            Assert.All(resource.SummaryData.Skip(1072), x => Assert.Equal(63, x));
        }
    }
}
