using System.Drawing;
using System.IO;
using System.Text;
using ICanAnimate2.VideoCacheing;
using Xunit;

namespace ICanAnimate2.Tests.Rendering
{
    public class VideoCacheTests
    {
        /// <summary>
        /// An uncompressed AVI of 4x2 frames at 10 fps, frame i filled with (20 * i) red, the form
        /// the DirectShow stand-in's file source reads.
        /// </summary>
        static void WriteAvi(string path, int frameCount)
        {
            const int width = 4, height = 2, size = width * 3 * height;
            int movi = 4 + frameCount * (8 + size), strl = 4 + 64 + 48, hdrl = 4 + 64 + 8 + strl;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                void Chunk(string id, params int[] values)
                {
                    w.Write(Encoding.ASCII.GetBytes(id));
                    foreach (int x in values)
                        w.Write(x);
                }
                Chunk("RIFF", 4 + 8 + hdrl + 8 + movi);
                Chunk("AVI LIST", hdrl);
                Chunk("hdrlavih", 56, 100000, 0, 0, 0, frameCount, 0, 1, size, width, height, 0, 0, 0, 0);
                Chunk("LIST", strl);
                Chunk("strlstrh", 56);
                Chunk("vidsDIB ", 0, 0, 0, 1, 10, 0, frameCount, size, -1, 0, 0, 0);
                Chunk("strf", 40, 40, width, height, 0x180001, 0, size, 0, 0, 0, 0);
                Chunk("LIST", movi);
                Chunk("movi");
                for (int i = 0; i < frameCount; i++)
                {
                    Chunk("00db", size);
                    for (int p = 0; p < width * height; p++)
                        w.Write(new byte[] { 0, 0, (byte)(20 * i) });
                }
            }
        }

        [Fact]
        public void KeepsOneReaderPerFileUntilFlushed()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".avi");
            try
            {
                WriteAvi(path, 5);
                var cache = new VideoCache();
                Assert.Equal(0.5, cache.GetDuration(path).TotalSeconds, 6);
                using (Bitmap frame = cache.GetFrame(path, 0.25))
                    Assert.Equal(Color.FromArgb(40, 0, 0).ToArgb(), frame.GetPixel(3, 1).ToArgb());

                // The open reader still answers for the file it opened.
                WriteAvi(path, 3);
                Assert.Equal(0.5, cache.GetDuration(path).TotalSeconds, 6);
                cache.Flush();
                Assert.Equal(0.3, cache.GetDuration(path).TotalSeconds, 6);
                cache.Flush();
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
