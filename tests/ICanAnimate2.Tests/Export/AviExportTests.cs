using System;
using System.Drawing;
using System.IO;
using System.Windows.Threading;
using VideoEncoding;
using VideoReader;
using Xunit;

namespace ICanAnimate2.Tests.Export
{
    public class AviExportTests
    {
        /// <summary>
        /// Starts an export with the completion it is given and runs this thread's dispatcher
        /// until the export completes (true) or 30 s have passed (false).
        /// </summary>
        static bool RunExport(Action<Action> start)
        {
            var frame = new DispatcherFrame();
            bool completed = false;
            var timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
            timeout.Tick += (s, e) => frame.Continue = false;
            timeout.Start();
            start(() => { completed = true; frame.Continue = false; });
            Dispatcher.PushFrame(frame);
            timeout.Stop();
            return completed;
        }

        [Fact]
        public void UncompressedAviExportReadsBackWithItsDurationAndFrames()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            int frames = 0, audioBlocks = 0;
            try
            {
                Assert.True(RunExport(complete => new VideoEncoder(file, 8, 6, 10, VideoType.UncompressedAvi, Dispatcher.CurrentDispatcher,
                    buffer =>
                    {
                        if (frames == 4)
                            return false;
                        using (var g = Graphics.FromImage(buffer))
                            g.Clear(Color.FromArgb(50 * frames++, 0, 200));
                        buffer.SetPixel(0, 5, Color.White);
                        return true;
                    },
                    buffer =>
                    {
                        Assert.Equal(44100 / 10 * 4, buffer.numBytes);
                        audioBlocks++;
                        return true;
                    },
                    complete)));
                Assert.Equal(4, audioBlocks);
                using (var reader = new VideoFileReader(file))
                {
                    Assert.Equal(0.4, reader.Duration.TotalSeconds, 6);
                    using (Bitmap frame = reader.GetSample(0.25))
                    {
                        Assert.Equal(new Size(8, 6), frame.Size);
                        Assert.Equal(Color.FromArgb(100, 0, 200).ToArgb(), frame.GetPixel(7, 0).ToArgb());
                        Assert.Equal(Color.White.ToArgb(), frame.GetPixel(0, 5).ToArgb());
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACancelledExportStopsAfterTheFrameInProgressAndStillEnds()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            VideoEncoder encoder = null;
            int frames = 0;
            try
            {
                Assert.True(RunExport(complete => encoder = new VideoEncoder(file, 8, 6, 10, VideoType.UncompressedAvi, Dispatcher.CurrentDispatcher,
                    buffer =>
                    {
                        if (++frames == 2)
                            encoder.Cancel();
                        return true;
                    },
                    buffer => true,
                    complete)));
                Assert.Equal(2, frames);
                using (var reader = new VideoFileReader(file))
                    Assert.Equal(0.2, reader.Duration.TotalSeconds, 6);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
