/*
 * Small float vectors for the pixel loops: Vector3 holds a colour in Y, Cb, Cr, and Vector2 its
 * chroma direction.
 */
using System;

namespace Drawing2D.GDIRenderer.PixelProcessing;

public struct Vector3
{
    public float x;
    public float y;
    public float z;
}

public struct Vector2
{
    public float x;
    public float y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static float Dot(ref Vector2 a, ref Vector2 b)
    {
        return a.x * b.x + a.y * b.y;
    }

    public static float Length(ref Vector2 v)
    {
        return (float)Math.Sqrt(v.x * v.x + v.y * v.y);
    }

    /// <summary>Scales v to length 1; a zero vector stays zero, as in ChromaKey.</summary>
    public static void Normalize(ref Vector2 v)
    {
        float length = Length(ref v);
        float divisor = length == 0f ? 1f : length;
        v.x /= divisor;
        v.y /= divisor;
    }
}
