/*
 * A 32bpp ARGB System.Drawing bitmap that pixels from CPU memory are copied into, so that the GDI
 * render target can draw it through a texture brush.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Drawing2D.GDIRenderer;

public class GDIBitmap : IBitmap, IDisposable
{
    private Bitmap image;

    internal GDIBitmap(int width, int height)
    {
        image = new Bitmap(width, height, PixelFormat.Format32bppArgb);
    }

    public void Dispose()
    {
        image.Dispose();
    }

    public int Width { get { return image.Width; } }
    public int Height { get { return image.Height; } }

    internal Bitmap Image { get { return image; } }

    /// <summary>Rgb24 pixels get alpha 255; Argb32 rows are copied as they are.</summary>
    public unsafe void SetPixels(IntPtr buffer, int bufferStride, BufferPixelFormat pixelFormat)
    {
        var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int row = 0; row < image.Height; row++)
            {
                byte* source = (byte*)buffer + row * bufferStride;
                byte* destination = (byte*)data.Scan0 + row * data.Stride;
                if (pixelFormat == BufferPixelFormat.Argb32)
                {
                    Buffer.MemoryCopy(source, destination, image.Width * 4, image.Width * 4);
                    continue;
                }
                for (int col = 0; col < image.Width; col++)
                {
                    destination[4 * col] = source[3 * col];
                    destination[4 * col + 1] = source[3 * col + 1];
                    destination[4 * col + 2] = source[3 * col + 2];
                    destination[4 * col + 3] = 255;
                }
            }
        }
        finally
        {
            image.UnlockBits(data);
        }
    }
}
