using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Drawing2D;
using ICanAnimate2.Rendering;
using Xunit;

namespace ICanAnimate2.Tests.Rendering
{
    public class GDIInteropTests
    {
        /// <summary>Keeps what SetPixels was handed: the rows, their stride and layout.</summary>
        class RecordingBitmap : IBitmap
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public byte[] Pixels;
            public int Stride;
            public BufferPixelFormat? Format;

            public void SetPixels(IntPtr buffer, int bufferStride, BufferPixelFormat pixelFormat)
            {
                Pixels = new byte[bufferStride * Height];
                Marshal.Copy(buffer, Pixels, 0, Pixels.Length);
                Stride = bufferStride;
                Format = pixelFormat;
            }
        }

        static Bitmap TwoColumns(PixelFormat format)
        {
            var bitmap = new Bitmap(2, 2, format);
            for (int y = 0; y < 2; y++)
            {
                bitmap.SetPixel(0, y, Color.FromArgb(255, 10, 20, 30));
                bitmap.SetPixel(1, y, Color.FromArgb(255, 200, 150, 100));
            }
            return bitmap;
        }

        [Fact]
        public void CopyFromGDIHandsOnRowsInTheLayoutTheyHave()
        {
            var bgr = new RecordingBitmap { Width = 2, Height = 2 };
            using (var source = TwoColumns(PixelFormat.Format24bppRgb))
                GDIInterop.CopyFromGDI(source, bgr);
            Assert.Equal(BufferPixelFormat.Rgb24, bgr.Format);
            // Second row, second pixel: B, G, R.
            Assert.Equal(new byte[] { 100, 150, 200 }, new ArraySegment<byte>(bgr.Pixels, bgr.Stride + 3, 3));

            var bgra = new RecordingBitmap { Width = 2, Height = 2 };
            using (var source = TwoColumns(PixelFormat.Format32bppArgb))
                GDIInterop.CopyFromGDI(source, bgra);
            Assert.Equal(BufferPixelFormat.Argb32, bgra.Format);
            Assert.Equal(new byte[] { 30, 20, 10, 255, 100, 150, 200, 255 }, new ArraySegment<byte>(bgra.Pixels, bgra.Stride, 8));
        }

        [Fact]
        public void CopyFromGDILeavesOtherFormatsAlone()
        {
            var destination = new RecordingBitmap { Width = 2, Height = 2 };
            using (var source = new Bitmap(2, 2, PixelFormat.Format8bppIndexed))
                GDIInterop.CopyFromGDI(source, destination);
            Assert.Null(destination.Format);
        }
    }
}
