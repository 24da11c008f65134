using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ICanAnimate2.NewExporting;
using VideoReader;
using WindowsMediaLib.Defs;
using Xunit;

namespace ICanAnimate2.Tests.Export
{
    public class WmvEncodingTests
    {
        const int width = 16, height = 8, fps = 25, frames = 3;
        // As NewVideoEncoder computes it: 1/25 s of 16-bit stereo 44.1 kHz audio.
        const int audioBufferSize = 7056;

        /// <summary>
        /// Writes frames of 16x8 through WmvEncoding as NewVideoEncoder does, each after its audio
        /// block; frame i is (40 i, 255 - 40 i, 7) with a white pixel at (i, i). Returns the samples
        /// written: input, time and bytes.
        /// </summary>
        static List<Tuple<int, long, byte[]>> WriteExport(string file)
        {
            var written = new List<Tuple<int, long, byte[]>>();
            var state = WmvEncoding.CreateEncoder(file, width, height, fps, PixelFormat.Format24bppRgb, true, 44100, 2, 16, audioBufferSize);
            WmvEncoding.Begin(state);
            using (var frame = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                for (int i = 0; i < frames; i++)
                {
                    var time = i * TimeSpan.FromSeconds(1.0 / fps).Ticks;
                    var audio = Enumerable.Range(0, audioBufferSize).Select(x => (byte)(x * (i + 1))).ToArray();
                    WmvEncoding.WriteSample(state, 1, time, audio.Length, false, buf => Marshal.Copy(audio, 0, buf, audio.Length));
                    written.Add(Tuple.Create(1, time, audio));

                    using (var g = Graphics.FromImage(frame))
                        g.Clear(Color.FromArgb(40 * i, 255 - 40 * i, 7));
                    frame.SetPixel(i, i, Color.White);
                    var bits = frame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, frame.PixelFormat);
                    var pixels = new byte[Math.Abs(bits.Stride * bits.Height)];
                    Marshal.Copy(bits.Scan0, pixels, 0, pixels.Length);
                    WmvEncoding.WriteSample(state, 0, time, pixels.Length, false, buf => Marshal.Copy(pixels, 0, buf, pixels.Length));
                    frame.UnlockBits(bits);
                    written.Add(Tuple.Create(0, time, pixels));
                }
            }
            WmvEncoding.End(state);
            WmvEncoding.Dispose(state);
            return written;
        }

        [Fact]
        public void EncoderWritesEachAudioBlockAndFrameInOrder()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            try
            {
                var written = WriteExport(file);

                // The stand-in's layout (stubs/WindowsMediaLib/Writer.cs): inputs, then the samples.
                using (var reader = new BinaryReader(File.OpenRead(file)))
                {
                    Assert.Equal("WMSI", Encoding.ASCII.GetString(reader.ReadBytes(4)));
                    Assert.Equal(2, reader.ReadInt32());
                    var subTypes = new List<Guid>();
                    for (int input = 0; input < 2; input++)
                    {
                        reader.ReadBytes(16);
                        subTypes.Add(new Guid(reader.ReadBytes(16)));
                        reader.ReadBytes(16);
                        reader.ReadBytes(reader.ReadInt32());
                    }
                    Assert.Equal(new[] { MediaSubType.RGB24, MediaSubType.PCM }, subTypes);
                    foreach (var sample in written)
                    {
                        Assert.Equal(sample.Item1, reader.ReadInt32());
                        Assert.Equal(sample.Item2, reader.ReadInt64());
                        Assert.Equal((int)SampleFlag.None, reader.ReadInt32());
                        Assert.Equal(sample.Item3, reader.ReadBytes(reader.ReadInt32()));
                    }
                    Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheAudioInputTakesTheRequestedPcmFormat()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            try
            {
                // The stand-in's one audio format is 44.1 kHz stereo; the input is 22.05 kHz mono.
                var state = WmvEncoding.CreateEncoder(file, width, height, fps, PixelFormat.Format24bppRgb, true, 22050, 1, 16, 1764);
                WmvEncoding.Begin(state);
                WmvEncoding.End(state);
                WmvEncoding.Dispose(state);
                using (var reader = new BinaryReader(File.OpenRead(file)))
                {
                    // "WMSI", the input count and the video input; then the audio input's WAVEFORMATEX.
                    reader.ReadBytes(8 + 48);
                    reader.ReadBytes(reader.ReadInt32());
                    reader.ReadBytes(48);
                    var format = reader.ReadBytes(reader.ReadInt32());
                    Assert.Equal(1, BitConverter.ToInt16(format, 2));
                    Assert.Equal(22050, BitConverter.ToInt32(format, 4));
                    Assert.Equal(44100, BitConverter.ToInt32(format, 8));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AnExportedWmvReadsBackAsAVideo()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wmv");
            try
            {
                WriteExport(file);
                using (var reader = new VideoFileReader(file))
                {
                    Assert.Equal(0.12, reader.Duration.TotalSeconds, 6);
                    using (Bitmap frame = reader.GetSample(0.05))
                    {
                        Assert.Equal(new Size(width, height), frame.Size);
                        Assert.Equal(Color.FromArgb(40, 215, 7).ToArgb(), frame.GetPixel(0, 0).ToArgb());
                        Assert.Equal(Color.White.ToArgb(), frame.GetPixel(1, 1).ToArgb());
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
