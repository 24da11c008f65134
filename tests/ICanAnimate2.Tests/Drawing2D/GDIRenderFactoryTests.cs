using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows;
using Drawing2D;
using Drawing2D.GDIRenderer;
using Xunit;
using Bitmap = System.Drawing.Bitmap;
using GdiColor = System.Drawing.Color;
using Color = System.Windows.Media.Color;

namespace ICanAnimate2.Tests.Drawing2D
{
    /// <summary>
    /// The software renderer as RenderController uses it. Its API takes WPF colours from
    /// PresentationCore, which Mono lacks, so these run only where WPF is (Windows) and are skipped
    /// elsewhere.
    /// </summary>
    public class GDIRenderFactoryTests
    {
        static bool WpfLoads()
        {
            return Type.GetType("System.Windows.Media.Color, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;
        }

        /// <summary>Uploads a bitmap as GDIInterop.CopyFromGDI does.</summary>
        static IBitmap Upload(IRenderFactory factory, Bitmap source, BufferPixelFormat format)
        {
            var bitmap = factory.AllocBitmap(source.Width, source.Height);
            var data = source.LockBits(new System.Drawing.Rectangle(0, 0, source.Width, source.Height), ImageLockMode.ReadOnly, source.PixelFormat);
            bitmap.SetPixels(data.Scan0, data.Stride, format);
            source.UnlockBits(data);
            return bitmap;
        }

        /// <summary>Copies the target out as GDIInterop.CopyToGDI does.</summary>
        static Bitmap CopyOut(IRenderTarget target)
        {
            var result = new Bitmap(target.PixelWidth, target.PixelHeight, PixelFormat.Format32bppArgb);
            var data = result.LockBits(new System.Drawing.Rectangle(0, 0, result.Width, result.Height), ImageLockMode.WriteOnly, result.PixelFormat);
            target.Copy(data.Scan0);
            result.UnlockBits(data);
            return result;
        }

        static Bitmap Filled(int width, int height, PixelFormat format, params GdiColor[] columns)
        {
            var bitmap = new Bitmap(width, height, format);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    bitmap.SetPixel(x, y, columns[x * columns.Length / width]);
            return bitmap;
        }

        [SkippableFact]
        public void ClearsFillsDrawsABitmapAndCopiesOut()
        {
            Skip.IfNot(WpfLoads(), "PresentationCore is not available");
            RenderShapes();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RenderShapes()
        {
            var factory = new GDIRenderFactory(1 << 20, 1 << 20);
            var target = factory.AllocRenderTarget(40, 30);
            var texture = Upload(factory, Filled(10, 10, PixelFormat.Format24bppRgb, GdiColor.Yellow), BufferPixelFormat.Rgb24);

            target.Begin();
            target.Clear(Color.FromRgb(0, 0, 255));
            target.DrawRectangle(new Rect(0, 0, 10, 10), new SolidColorBrush(Color.FromRgb(255, 0, 0)));
            target.DrawPolygon(new[] { new Point(20, 0), new Point(40, 0), new Point(40, 20) },
                new SolidColorBrush(Color.FromRgb(0, 255, 0)));
            target.DrawRectangle(new Rect(0, 20, 10, 10), new TextureBrush(texture));
            target.End();
            var result = CopyOut(target);
            factory.Free(texture);
            factory.Free(target);

            Assert.Equal(GdiColor.FromArgb(255, 255, 0, 0).ToArgb(), result.GetPixel(5, 5).ToArgb());
            Assert.Equal(GdiColor.FromArgb(255, 0, 255, 0).ToArgb(), result.GetPixel(35, 5).ToArgb());
            Assert.Equal(GdiColor.FromArgb(255, 0, 0, 255).ToArgb(), result.GetPixel(22, 15).ToArgb());
            Assert.Equal(GdiColor.FromArgb(255, 255, 255, 0).ToArgb(), result.GetPixel(5, 25).ToArgb());
            Assert.Equal(GdiColor.FromArgb(255, 0, 0, 255).ToArgb(), result.GetPixel(30, 25).ToArgb());
        }

        [SkippableFact]
        public void ChromaKeyBrushLeavesTheKeyedAreaTransparent()
        {
            Skip.IfNot(WpfLoads(), "PresentationCore is not available");
            RenderChromaKey();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RenderChromaKey()
        {
            var factory = new GDIRenderFactory(1 << 20, 1 << 20);
            var target = factory.AllocRenderTarget(20, 10);
            var texture = Upload(factory, Filled(20, 10, PixelFormat.Format32bppArgb, GdiColor.FromArgb(0, 255, 0), GdiColor.FromArgb(200, 40, 40)),
                BufferPixelFormat.Argb32);

            target.Begin();
            target.Clear(Color.FromArgb(0, 0, 0, 0));
            target.DrawRectangle(new Rect(0, 0, 20, 10),
                new ChromaKeyBrush(texture) { KeyColor = Color.FromRgb(0, 255, 0), Tolerance = 0.1, Smoothing = 0.1 });
            target.End();
            var result = CopyOut(target);

            Assert.Equal(0, result.GetPixel(4, 5).A);
            Assert.Equal(GdiColor.FromArgb(255, 200, 40, 40).ToArgb(), result.GetPixel(15, 5).ToArgb());
        }
    }
}
