/*
 * The size of a render target or bitmap, as the key pools lend by.
 */
using System;

namespace Drawing2D;

public struct BufferSizeKey : IEquatable<BufferSizeKey>
{
    public BufferSizeKey(int width, int height)
    {
        Width = width;
        Height = height;
    }

    public int Width { get; private set; }
    public int Height { get; private set; }

    public bool Equals(BufferSizeKey other)
    {
        return Width == other.Width && Height == other.Height;
    }

    public override bool Equals(object obj)
    {
        return obj is BufferSizeKey && Equals((BufferSizeKey)obj);
    }

    public override int GetHashCode()
    {
        return Width * 31 + Height;
    }
}
