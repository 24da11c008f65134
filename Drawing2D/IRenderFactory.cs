/*
 * The render interfaces every renderer of the program draws through. A factory lends render
 * targets and bitmaps of a given size and takes them back with Free; Direct3DFactory draws on the
 * graphics card and GDIRenderFactory in software, and objects go back only to the factory that
 * lent them.
 */
using System;
using System.Windows.Media;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace Drawing2D;

public interface IRenderFactory
{
    /// <summary>False while the factory can't draw, such as while a Direct3D device is lost.</summary>
    bool CanRender();
    IRenderTarget AllocRenderTarget(int width, int height);
    IBitmap AllocBitmap(int width, int height);
    void Free(IRenderTarget renderTarget);
    void Free(IBitmap bitmap);
}

/// <summary>
/// A surface of PixelWidth × PixelHeight pixels, drawn between Begin and End. Geometry is given in
/// pixels and goes through Transform first.
/// </summary>
public interface IRenderTarget
{
    int PixelWidth { get; }
    int PixelHeight { get; }
    Matrix Transform { get; set; }
    void Begin();
    void End();
    void Clear(Color color);
    void DrawRectangle(Rect rect, Brush brush);
    void DrawPolygon(Point[] points, Brush brush);
    /// <summary>Writes the pixels as rows of PixelWidth * 4 bytes, B, G, R, A.</summary>
    void Copy(IntPtr buffer);
    /// <summary>Copies the pixels into a bitmap of the same size from the same factory.</summary>
    void Copy(IBitmap bitmap);
}

/// <summary>Pixels from CPU memory that brushes draw with.</summary>
public interface IBitmap
{
    int Width { get; }
    int Height { get; }
    void SetPixels(IntPtr buffer, int bufferStride, BufferPixelFormat pixelFormat);
}

/// <summary>
/// The layout of a buffer handed to IBitmap.SetPixels, byte by byte in memory as in GDI+'s
/// Format24bppRgb and Format32bppArgb.
/// </summary>
public enum BufferPixelFormat
{
    /// <summary>3 bytes per pixel: B, G, R.</summary>
    Rgb24,
    /// <summary>4 bytes per pixel: B, G, R, A.</summary>
    Argb32
}
