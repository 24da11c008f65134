/*
 * Wraps a fixed-size Direct3D texture, created in the constructor, so that pixels from CPU memory
 * can be uploaded and a render target can draw the texture through TextureHandle. SetPixels
 * forwards the buffer to the RGB or ARGB upload according to its format, and any other format does
 * nothing. Dispose releases the texture.
 */
using System;
using D3D9Renderer;

namespace Drawing2D.Direct3DRenderer;

public class Direct3DBitmap(Device device, int width, int height) : IBitmap, IDisposable
{
    private Device device = device;
    private int width = width;
    private int height = height;
    private Texture texture = new Texture(device, width, height);

    public void Dispose()
    {
        texture.Dispose();
    }

    public int Width { get { return width; } }
    public int Height { get { return height; } }

    public void SetPixels(IntPtr buffer, int bufferStride, BufferPixelFormat pixelFormat)
    {
        switch (pixelFormat)
        {
            case BufferPixelFormat.Rgb24:
                texture.SetPixelsRgb(buffer, bufferStride);
                break;
            case BufferPixelFormat.Argb32:
                texture.SetPixelsArgb(buffer, bufferStride);
                break;
        }
    }

    internal Texture TextureHandle { get { return texture; } }
}
