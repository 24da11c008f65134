using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using VideoReader;
using Xunit;

namespace ICanAnimate2.Tests.Media
{
    public class VideoReaderTests
    {
        /// <summary>
        /// Writes an uncompressed AVI: one stream of 24-bit bottom-up frames at fps.
        /// </summary>
        static void WriteAvi(string path, IList<Bitmap> frames, int fps)
        {
            int width = frames[0].Width, height = frames[0].Height;
            int stride = (width * 3 + 3) & ~3, size = stride * height;
            int movi = 4 + frames.Count * (8 + size);
            int strl = 4 + (8 + 56) + (8 + 40);
            int hdrl = 4 + (8 + 56) + (8 + strl);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                void Id(string fourCC) => w.Write(Encoding.ASCII.GetBytes(fourCC));
                Id("RIFF"); w.Write(4 + (8 + hdrl) + (8 + movi)); Id("AVI ");
                Id("LIST"); w.Write(hdrl); Id("hdrl");
                Id("avih"); w.Write(56);
                foreach (int x in new[] { 1000000 / fps, 0, 0, 0, frames.Count, 0, 1, size, width, height, 0, 0, 0, 0 })
                    w.Write(x);
                Id("LIST"); w.Write(strl); Id("strl");
                Id("strh"); w.Write(56); Id("vids"); Id("DIB ");
                foreach (int x in new[] { 0, 0, 0, 1, fps, 0, frames.Count, size, -1, 0, 0, 0 })
                    w.Write(x);
                Id("strf"); w.Write(40);
                w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
                foreach (int x in new[] { 0, size, 0, 0, 0, 0 })
                    w.Write(x);
                Id("LIST"); w.Write(movi); Id("movi");
                foreach (var frame in frames)
                {
                    Id("00db"); w.Write(size);
                    var dib = new byte[size];
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            Color c = frame.GetPixel(x, height - 1 - y);
                            dib[y * stride + 3 * x] = c.B;
                            dib[y * stride + 3 * x + 1] = c.G;
                            dib[y * stride + 3 * x + 2] = c.R;
                        }
                    w.Write(dib);
                }
            }
        }

        /// <summary>
        /// Frame i: the top half shows 40 * i red, the bottom half is blue.
        /// </summary>
        static Bitmap Frame(int i)
        {
            var bitmap = new Bitmap(10, 6);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Blue);
                using (var brush = new SolidBrush(Color.FromArgb(40 * i, 0, 0)))
                    g.FillRectangle(brush, 0, 0, 10, 3);
            }
            return bitmap;
        }

        [Fact]
        public void ReaderGivesTheDurationAndTheFrameAtATime()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            var frames = Enumerable.Range(0, 5).Select(Frame).ToList();
            WriteAvi(path, frames, 10);
            try
            {
                using (var reader = new VideoFileReader(path))
                {
                    Assert.Equal(0.5, reader.Duration.TotalSeconds, 6);
                    using (Bitmap frame = reader.GetSample(0.25))
                    {
                        Assert.Equal(new Size(10, 6), frame.Size);
                        Assert.Equal(Color.FromArgb(80, 0, 0).ToArgb(), frame.GetPixel(9, 0).ToArgb());
                        Assert.Equal(Color.Blue.ToArgb(), frame.GetPixel(0, 5).ToArgb());
                    }
                    using (Bitmap frame = reader.GetSample(0.4))
                        Assert.Equal(Color.FromArgb(160, 0, 0).ToArgb(), frame.GetPixel(0, 0).ToArgb());
                }
            }
            finally
            {
                frames.ForEach(x => x.Dispose());
                File.Delete(path);
            }
        }
    }
}
