/*
 * Lays out one 32-bit pixel as B, G, R, A bytes at fixed offsets, matching the in-memory byte
 * order of Format32bppArgb, so pointers into locked bitmap data can be read and written as
 * ColorBgra. FromColor copies a WPF Color channel by channel.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Drawing2D.GDIRenderer.PixelProcessing;

/// <summary>
/// http://blogs.msdn.com/pfxteam/archive/2008/11/26/9166304.aspx
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct ColorBgra
{
    [FieldOffset(0)]
    public Byte B;
    [FieldOffset(1)]
    public Byte G;
    [FieldOffset(2)]
    public Byte R;
    [FieldOffset(3)]
    public Byte A;

    public static ColorBgra FromColor(Color color)
    {
        return new ColorBgra { R = color.R, G = color.G, B = color.B, A = color.A };
    }
}
