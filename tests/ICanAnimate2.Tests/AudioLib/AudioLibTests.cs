using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AudioLib;
using AudioLib.AudioDevices;
using NAudio.Wave;
using Xunit;

namespace ICanAnimate2.Tests.AudioLib
{
    public class AudioLibTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "audiolib-" + Guid.NewGuid().ToString("N"));

        public AudioLibTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Writes a 16-bit 44.1 kHz wav made of (seconds, constant sample) parts.</summary>
        string WriteWav(string name, int channels, params (double seconds, short value)[] parts)
        {
            string path = Path.Combine(dir, name);
            using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, channels)))
            {
                foreach (var part in parts)
                {
                    var samples = Enumerable.Repeat(part.value, (int)(part.seconds * 44100) * channels).ToArray();
                    writer.WriteSamples(samples, 0, samples.Length);
                }
            }
            return path;
        }

        static byte[] Constant16(int bytes, short value)
        {
            return Enumerable.Range(0, bytes).Select(i => (byte)(i % 2 == 0 ? value & 0xff : value >> 8)).ToArray();
        }

        [Fact]
        public void DurationAndReadabilityOfAWavAndOfAFileThatIsNotAudio()
        {
            string wav = WriteWav("clip.wav", 2, (1.5, 1000));
            string text = Path.Combine(dir, "text.wav");
            File.WriteAllText(text, "not audio at all");

            var controller = new AudioController();
            Assert.Equal(TimeSpan.FromSeconds(1.5), controller.GetFileDuration(wav).Value);
            Assert.True(controller.GetFileDuration(text).IsNone);
            Assert.True(AudioFileInspector.IsFileReadable(wav));
            Assert.False(AudioFileInspector.IsFileReadable(text));
            using (var stream = File.OpenRead(wav))
            {
                Assert.True(AudioFileInspector.IsFileReadable(stream, wav));
                Assert.Equal(0, stream.Position);
            }
            using (var stream = File.OpenRead(text))
            {
                Assert.False(AudioFileInspector.IsFileReadable(stream, text));
            }
        }

        /// <summary>
        /// Clip a: 0.5 for 0.3 s from 0 s at full volume. Clip b: 0.8 for 0.05 s, then 0.25, of
        /// which 0.1 s after the first 0.05 s plays from 0.1 s at half volume.
        /// </summary>
        static void AssertMixOfTwoClips(WaveStream mixer)
        {
            Func<double, float> sampleAt = seconds =>
            {
                mixer.Position = (long)(seconds * 44100) * mixer.WaveFormat.BlockAlign;
                var frame = new byte[8];
                mixer.Read(frame, 0, 8);
                Assert.Equal(BitConverter.ToSingle(frame, 0), BitConverter.ToSingle(frame, 4));
                return BitConverter.ToSingle(frame, 0);
            };
            Assert.Equal(WaveFormat.CreateIeeeFloatWaveFormat(44100, 2), mixer.WaveFormat);
            Assert.Equal(0.5f, sampleAt(0.05));
            Assert.Equal(0.625f, sampleAt(0.15));
            Assert.Equal(0.5f, sampleAt(0.25));
        }

        [Fact]
        public void MixOfTwoClipsAtTheirStartTimesOffsetsLengthsAndVolumes()
        {
            string a = WriteWav("a.wav", 1, (0.3, 16384));
            string b = WriteWav("b.wav", 1, (0.05, 26214), (0.35, 8192));
            var start = new[] { TimeSpan.Zero, TimeSpan.FromSeconds(0.1) };
            var offset = new[] { TimeSpan.Zero, TimeSpan.FromSeconds(0.05) };
            var length = new[] { TimeSpan.FromSeconds(0.3), TimeSpan.FromSeconds(0.1) };
            var volume = new[] { 1f, 0.5f };
            var files = new[] { a, b };

            using (var mix = new AudioMix(Enumerable.Range(0, 2).Select(i => new AudioClip
            {
                Filename = files[i], StartTime = start[i], SourceOffset = offset[i], SourceLength = length[i], Volume = volume[i]
            })))
            {
                AssertMixOfTwoClips(mix.Mixer);
            }

            var streams = files.Select(File.OpenRead).ToList();
            var mixer = PlaybackMixing.ConstructMixer(Enumerable.Range(0, 2).Select(i => new MixClip
            {
                Data = streams[i], AudioType = AudioType.Wave,
                StartTime = start[i], SourceOffset = offset[i], SourceLength = length[i], Volume = volume[i]
            }).ToList());
            AssertMixOfTwoClips(mixer.Item1);
            mixer.Item2.Dispose();
            Assert.All(streams, stream => Assert.False(stream.CanRead));
        }

        [Fact]
        public void TwentyFourBitWavIsParsedTo16Bit()
        {
            string path = Path.Combine(dir, "24.wav");
            using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 24, 1)))
            {
                writer.Write(new byte[] { 0x56, 0x34, 0x12, 0x56, 0x34, 0xF2 }, 0, 6);
            }
            using (var input = File.OpenRead(path))
            {
                WaveStream stream = StreamParsing.GetStream(input, AudioType.Wave, true).Value;
                var data = new byte[8];
                Assert.Equal(new WaveFormat(44100, 16, 1), stream.WaveFormat);
                Assert.Equal(4, stream.Read(data, 0, 8));
                Assert.Equal(new byte[] { 0x34, 0x12, 0x34, 0xF2 }, data.Take(4));
            }
        }

        /// <summary>Takes the place of the device: keeps the listener so the test can feed it.</summary>
        class FedDevices : Devices
        {
            public Action<WaveFormat, WaveInEventArgs> Listener;
            public int Listening;

            public override IDisposable StartListening(int deviceIndex, Action<WaveFormat, WaveInEventArgs> listener)
            {
                Listener = listener;
                Listening++;
                return new DelegateDisposable(() =>
                {
                    Listening--;
                    if (Listener == listener)
                        Listener = null;
                });
            }
        }

        class ReadableRecordingFile : RecordingFile
        {
            public ReadableRecordingFile(string filename, Devices devices) : base(filename, devices, 0) { }

            public byte Entry(int index)
            {
                return GetSummaryEntry(index);
            }
        }

        [Fact]
        public void RecordingFileWritesTheWavItsLengthAndPeaksPerSummarySlot()
        {
            string path = Path.Combine(dir, "rec.wav");
            var devices = new FedDevices();
            var recording = new ReadableRecordingFile(path, devices);
            var lengths = new List<TimeSpan>();
            recording.LengthChanged += (name, length) => lengths.Add(length);

            // 1 s of mono 16-bit: 0.5 for the first half, 0.25 for the second, in buffers of
            // 4410 bytes that do not end on summary block boundaries.
            var format = new WaveFormat(44100, 1);
            for (int i = 0; i < 20; i++)
            {
                devices.Listener(format, new WaveInEventArgs(Constant16(4410, (short)(i < 10 ? 16384 : 8192)), 4410));
            }

            Assert.Equal(TimeSpan.FromSeconds(1), lengths.Last());
            Assert.Equal(TimeSpan.FromSeconds(1), recording.GetDuration().Value);
            Assert.All(Enumerable.Range(0, 700).Select(recording.Entry), e => Assert.Equal(127, e));
            Assert.All(Enumerable.Range(900, 600).Select(recording.Entry), e => Assert.Equal(63, e));
            Assert.Equal(0, recording.Entry(5000));

            recording.Dispose();
            Assert.Null(devices.Listener);
            Assert.Equal(TimeSpan.FromSeconds(1), AudioFileInspector.GetDuration(path).Value);
        }

        [Fact]
        public void RecordingFileDisposedBeforeItsFirstBufferStopsListening()
        {
            var devices = new FedDevices();
            new RecordingFile(Path.Combine(dir, "empty.wav"), devices, 0).Dispose();
            Assert.Equal(0, devices.Listening);
        }

        [Fact]
        public void StartingAgainOnTheSamePathEndsTheFirstRecording()
        {
            var devices = new FedDevices();
            var controller = new AudioController();
            typeof(AudioController).GetField("devices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(controller, devices);
            string path = Path.Combine(dir, "again.wav");

            controller.StartRecording(0, path, null);
            devices.Listener(new WaveFormat(44100, 1), new WaveInEventArgs(Constant16(8820, 1000), 8820));
            controller.StartRecording(0, path, null);
            Assert.Equal(1, devices.Listening);
        }

        [Fact]
        public void AudioRecorderWritesOnlyBetweenStartAndStopKeepsItsPeaksAndClosesOnDispose()
        {
            // The recorder opens and starts its own WaveIn, which needs a device and a window: here
            // both are built without their constructors and the capture handler is fed directly.
            var recorder = (AudioRecorder)FormatterServices.GetUninitializedObject(typeof(AudioRecorder));
            var waveIn = (WaveIn)FormatterServices.GetUninitializedObject(typeof(WaveIn));
            waveIn.WaveFormat = new WaveFormat(44100, 1);
            typeof(AudioRecorder).GetField("waveInStream", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(recorder, waveIn);
            var onData = (EventHandler<WaveInEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<WaveInEventArgs>), recorder, "waveInStream_DataAvailable");
            Action<short> feed = value => onData(null, new WaveInEventArgs(Constant16(8820, value), 8820));
            string path = Path.Combine(dir, "recorder.wav");

            Assert.Equal(0, recorder.GetMaxSample(TimeSpan.Zero, TimeSpan.FromSeconds(0.01)));
            feed(1000);
            recorder.StartRecording(path);
            feed(16384);
            feed(8192);
            Assert.Equal(0.25, recorder.SignalVolume);
            recorder.StopRecording();
            feed(1000);

            Assert.Equal(TimeSpan.FromSeconds(0.2), recorder.RecordingLength);
            Assert.Equal(TimeSpan.FromSeconds(0.2), AudioFileInspector.GetDuration(path).Value);
            Assert.Equal(0.5, recorder.GetMaxSample(TimeSpan.FromSeconds(0.05), TimeSpan.FromSeconds(0.01)));
            Assert.Equal(0.25, recorder.GetMaxSample(TimeSpan.FromSeconds(0.15), TimeSpan.FromSeconds(0.01)));

            string disposed = Path.Combine(dir, "disposed.wav");
            recorder.StartRecording(disposed);
            feed(16384);
            recorder.Dispose();
            Assert.Equal(TimeSpan.FromSeconds(0.1), AudioFileInspector.GetDuration(disposed).Value);
        }
    }
}
