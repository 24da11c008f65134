/*
 * Draws into one 32bpp ARGB System.Drawing bitmap what Direct3DRenderTarget draws on the card:
 * Clear replaces every pixel; rectangles and polygons (even-odd filled) go through Transform and
 * are filled by brush kind. Solid colours are opaque, as the Direct3D path drops their alpha;
 * checkers, textures and chroma-keyed textures span the shape's bounds, and texture brushes blend
 * over what is there. The chroma key is computed on the CPU by ChromaKeying. Each call draws
 * straight into the bitmap, so Begin and End have nothing to do.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using Drawing2D.GDIRenderer.PixelProcessing;
using Color = System.Windows.Media.Color;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace Drawing2D.GDIRenderer;

public class GDIRenderTarget : IRenderTarget, IDisposable
{
    private Bitmap bitmap;

    public int PixelWidth { get { return bitmap.Width; } }
    public int PixelHeight { get { return bitmap.Height; } }
    public Matrix Transform { get; set; }

    internal GDIRenderTarget(int width, int height)
    {
        bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        Transform = Matrix.Identity;
    }

    public void Dispose()
    {
        bitmap.Dispose();
    }

    public void Begin()
    {
    }

    public void End()
    {
    }

    private static System.Drawing.Color ToGdi(Color color, byte alpha)
    {
        return System.Drawing.Color.FromArgb(alpha, color.R, color.G, color.B);
    }

    private static System.Drawing.Drawing2D.Matrix ToGdi(Matrix m)
    {
        return new System.Drawing.Drawing2D.Matrix((float)m.M11, (float)m.M12, (float)m.M21, (float)m.M22,
                                                   (float)m.OffsetX, (float)m.OffsetY);
    }

    public unsafe void Copy(IntPtr buffer)
    {
        var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        int rowBytes = bitmap.Width * 4;
        for (int row = 0; row < bitmap.Height; row++)
        {
            Buffer.MemoryCopy((byte*)data.Scan0 + row * data.Stride, (byte*)buffer + row * rowBytes, rowBytes, rowBytes);
        }
        bitmap.UnlockBits(data);
    }

    public void Copy(IBitmap bitmap)
    {
        if (!(bitmap is GDIBitmap))
        {
            throw new ArgumentException("bitmap must be a GDIBitmap");
        }
        var data = this.bitmap.LockBits(new Rectangle(0, 0, PixelWidth, PixelHeight), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        bitmap.SetPixels(data.Scan0, data.Stride, BufferPixelFormat.Argb32);
        this.bitmap.UnlockBits(data);
    }

    public void Clear(Color color)
    {
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.Clear(ToGdi(color, color.A));
        }
    }

    public void DrawRectangle(Rect rect, Brush brush)
    {
        using (var path = new GraphicsPath())
        {
            path.AddRectangle(new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height));
            Fill(path, brush);
        }
    }

    public void DrawPolygon(Point[] points, Brush brush)
    {
        // As with the Direct3D triangle fan, fewer than 3 points draw nothing.
        if (points.Length < 3)
            return;
        using (var path = new GraphicsPath(FillMode.Alternate))
        {
            path.AddPolygon(points.Select(point => new PointF((float)point.X, (float)point.Y)).ToArray());
            Fill(path, brush);
        }
    }

    private void Fill(GraphicsPath path, Brush brush)
    {
        var bounds = path.GetBounds();
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.Transform = ToGdi(Transform);

            if (brush is SolidColorBrush)
            {
                using (var fill = new SolidBrush(ToGdi(((SolidColorBrush)brush).Color, 255)))
                {
                    graphics.FillPath(fill, path);
                }
            }

            if (brush is CheckerBrush)
            {
                var cb = (CheckerBrush)brush;
                int columns = cb.HorizontalTiles != 0 ? cb.HorizontalTiles : 1;
                int rows = cb.VerticalTiles != 0 ? cb.VerticalTiles : 1;
                float tileWidth = bounds.Width / columns;
                float tileHeight = bounds.Height / rows;
                graphics.SetClip(path);
                using (var even = new SolidBrush(ToGdi(cb.EvenColor, 255)))
                using (var odd = new SolidBrush(ToGdi(cb.OddColor, 255)))
                {
                    for (int row = 0; row < rows; row++)
                    {
                        for (int col = 0; col < columns; col++)
                        {
                            graphics.FillRectangle((row + col) % 2 == 0 ? even : odd,
                                bounds.X + col * tileWidth, bounds.Y + row * tileHeight, tileWidth, tileHeight);
                        }
                    }
                }
            }

            if (brush is TextureBrush)
            {
                var tb = (TextureBrush)brush;
                var texture = ((GDIBitmap)tb.Texture).Image;
                if (tb.Alpha >= 1.0)
                {
                    DrawTexture(graphics, path, bounds, tb, texture);
                }
                else
                {
                    using (var faded = texture.Clone(new Rectangle(0, 0, texture.Width, texture.Height), PixelFormat.Format32bppArgb))
                    {
                        ScaleAlpha(faded, (float)tb.Alpha, null);
                        DrawTexture(graphics, path, bounds, tb, faded);
                    }
                }
            }

            if (brush is ChromaKeyBrush)
            {
                var cb = (ChromaKeyBrush)brush;
                var texture = ((GDIBitmap)cb.Texture).Image;
                using (var keyed = new Bitmap(texture.Width, texture.Height, PixelFormat.Format32bppArgb))
                {
                    ChromaKeying.ChromaKey(texture, keyed, (float)cb.Tolerance, (float)cb.Smoothing, ColorBgra.FromColor(cb.KeyColor));
                    if (cb.Mask != null)
                    {
                        ScaleAlpha(keyed, 1f, ((GDIBitmap)cb.Mask).Image);
                    }
                    DrawTexture(graphics, path, bounds, cb, keyed);
                }
            }
        }
    }

    /// <summary>
    /// Fills the shape with image, or the brush's SourceRect of it, spanning bounds: a point at
    /// (u, v) of the bounds, each from 0 to 1, shows the texel at TextureTransform(u, v).
    /// </summary>
    private static void DrawTexture(Graphics graphics, GraphicsPath path, RectangleF bounds, TextureBrushBase brush, Bitmap image)
    {
        var source = brush.SourceRect ?? new Rect(0, 0, image.Width, image.Height);
        var textureToBounds = new Matrix(1 / source.Width, 0, 0, 1 / source.Height, 0, 0);
        var inverse = brush.TextureTransform;
        inverse.Invert();
        textureToBounds.Append(inverse);
        textureToBounds.Append(new Matrix(bounds.Width, 0, 0, bounds.Height, bounds.X, bounds.Y));

        var sourceRect = new RectangleF((float)source.X, (float)source.Y, (float)source.Width, (float)source.Height);
        using (var fill = new System.Drawing.TextureBrush(image, sourceRect))
        {
            // Mirrored tiles keep the edge texels from blending with the opposite edge.
            fill.WrapMode = WrapMode.TileFlipXY;
            fill.Transform = ToGdi(textureToBounds);
            graphics.FillPath(fill, path);
        }
    }

    /// <summary>
    /// Scales each pixel's alpha by alpha and, where mask is given, by the mask's alpha at the same
    /// place, the mask stretched to the image.
    /// </summary>
    private static unsafe void ScaleAlpha(Bitmap image, float alpha, Bitmap mask)
    {
        using (var stretched = mask != null ? new Bitmap(mask, image.Width, image.Height) : null)
        {
            var rect = new Rectangle(0, 0, image.Width, image.Height);
            var imageData = image.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            var maskData = stretched?.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int row = 0; row < image.Height; row++)
            {
                var pixel = (ColorBgra*)((byte*)imageData.Scan0 + row * imageData.Stride);
                var maskPixel = maskData != null ? (ColorBgra*)((byte*)maskData.Scan0 + row * maskData.Stride) : null;
                for (int col = 0; col < image.Width; col++)
                {
                    float scale = maskPixel != null ? alpha * maskPixel[col].A / 255f : alpha;
                    pixel[col].A = (byte)(pixel[col].A * scale);
                }
            }
            if (maskData != null)
            {
                stretched.UnlockBits(maskData);
            }
            image.UnlockBits(imageData);
        }
    }
}
