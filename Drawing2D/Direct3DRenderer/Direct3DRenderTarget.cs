/*
 * Draws filled rectangles and polygons into one off-screen Direct3D render target. Callers bind it
 * with Begin, issue Clear, DrawRectangle or DrawPolygon, then call End, and can Copy the pixels
 * out to a buffer or a bitmap. Every fill goes through FillGeometry, which loads the world and
 * projection matrices into the shared vertex shader, picks the pixel shader and its constants from
 * the brush type, and draws triangles from a vertex buffer. A polygon is turned into a triangle
 * fan and drawn in two passes that use the stencil buffer before any colour is written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using D3D9Renderer;
using Matrix = System.Windows.Media.Matrix;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;

namespace Drawing2D.Direct3DRenderer;

public class Direct3DRenderTarget : IRenderTarget, IDisposable
{
    /// <summary>
    /// This is the capacity of polygonVB in vertices; 1500 is a multiple of 3, so a full chunk
    /// holds exactly 500 triangles.
    /// </summary>
    private const int VertexBufferSize = 1500;

    private Device device;
    private RenderTarget renderTarget;
    private Shaders shaders;
    private VertexBuffer quadVB;
    private VertexBuffer polygonVB;
    private Matrix4 projection;

    public int PixelWidth { get; private set; }
    public int PixelHeight { get; private set; }
    public Matrix Transform { get; set; }

    internal Direct3DRenderTarget(Device device, Shaders shaders, int width, int height)
    {
        this.device = device;
        this.shaders = shaders;
        this.PixelWidth = width;
        this.PixelHeight = height;
        this.Transform = Matrix.Identity;
        renderTarget = new RenderTarget(device, width, height);
        quadVB = VertexBuffer.CreateQuad(device);
        polygonVB = new VertexBuffer(device, VertexBufferSize);
        // Maps x from 0 to width and y from 0 at the top to height at the bottom, so geometry is
        // given in target pixels.
        projection = Matrix4.OrthoOffCenterLH(0, width, height, 0, 0.001f, 1000f);
    }

    public void Dispose()
    {
        quadVB.Dispose();
        polygonVB.Dispose();
        renderTarget.Dispose();
    }

    public void Begin()
    {
        // Binding comes first so that the frame begun next draws into this target.
        device.BindRenderTarget(renderTarget);
        device.Begin();
    }

    public void End()
    {
        device.End();
    }

    static Matrix4 FromWpfMatrix(Matrix matrix)
    {
        // Only the 2D linear part and the offsets are copied, and the z and w rows keep the
        // identity, so depth passes through unchanged.
        var result = Matrix4.Identity;
        result.M00 = (float)matrix.M11;
        result.M10 = (float)matrix.M12;
        result.M01 = (float)matrix.M21;
        result.M11 = (float)matrix.M22;
        result.M03 = (float)matrix.OffsetX;
        result.M13 = (float)matrix.OffsetY;
        return result;
    }

    public void Copy(IntPtr buffer)
    {
        renderTarget.Copy(buffer);
    }

    public void Copy(IBitmap bitmap)
    {
        if (!(bitmap is Direct3DBitmap))
        {
            throw new ArgumentException("bitmap must be a Direct3DBitmap");
        }
        renderTarget.Copy(((Direct3DBitmap)bitmap).TextureHandle);
    }

    public void Clear(Color color)
    {
        device.Clear(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
    }

    private static float[] ColorToArray3(Color color)
    {
        // Alpha is dropped, so brush colours reach the shaders as RGB in the range 0 to 1.
        return new float[] { color.R / 255f, color.G / 255f, color.B / 255f };
    }

    private static float[] ColorToArray4(Color color, float alpha)
    {
        return new float[] { color.R / 255f, color.G / 255f, color.B / 255f, 1f };
    }

    private void FillGeometry(VertexBuffer vb, Matrix4 worldMatrix, int primitiveCount, Brush brush)
    {
        // Each brush check below is a separate if, so a brush derived from TextureBrushBase runs
        // both the shared texture block and its own type's block.
        device.BindVertexBuffer(vb);
        device.BindVertexShader(shaders.VertexShader);

        device.SetVertexShaderConstant(shaders.VertexShader, "world", worldMatrix.ToArray());
        device.SetVertexShaderConstant(shaders.VertexShader, "projection", projection.ToArray());

        Matrix4 uvTransform = Matrix4.Identity;
        Matrix4 maskUvTransform = Matrix4.Identity;

        // solid color brush
        if (brush is SolidColorBrush)
        {
            SolidColorBrush scb = (SolidColorBrush)brush;
            device.BindPixelShader(shaders.SolidColor);
            device.SetVertexShaderConstant(shaders.VertexShader, "color",
                                           ColorToArray3(scb.Color));
        }

        if (brush is CheckerBrush)
        {
            CheckerBrush cb = (CheckerBrush)brush;
            device.BindPixelShader(shaders.Checkers);
            device.SetVertexShaderConstant(shaders.VertexShader, "color",
                                           new[] { 1f, 1f, 1f });
            device.SetPixelShaderConstant(shaders.Checkers, "oddColor",
                                          ColorToArray3(cb.OddColor));
            device.SetPixelShaderConstant(shaders.Checkers, "evenColor",
                                          ColorToArray3(cb.EvenColor));
            // The shader receives reciprocals of the tile counts, so 8 tiles across gives 0.125,
            // and a count of 0 is treated as 1 to avoid dividing by zero.
            float squareWidthReciprocal = cb.HorizontalTiles != 0 ? 1f / cb.HorizontalTiles : 1f;
            float squareHeightReciprocal = cb.VerticalTiles != 0 ? 1f / cb.VerticalTiles : 1f;
            device.SetPixelShaderConstant(shaders.Checkers, "squareSize",
                                          new[] { squareWidthReciprocal, squareHeightReciprocal });
        }

        // shared texture properties applied for both normal and chromakeyed textures
        if (brush is TextureBrushBase)
        {
            // The mask is sampled with the half-texel and source-rect mapping but without
            // TextureTransform, because its copy is taken before TextureTransform is applied.
            TextureBrushBase tb = (TextureBrushBase)brush;

            // half our texels to get our UVs in the right place
            var textureSize = new Size(tb.Texture.Width, tb.Texture.Height);
            // For a texture 256 texels wide, this shifts U by 0.5 / 256 ≈ 0.00195.
            uvTransform = uvTransform *
                          Matrix4.Translation(0.5f / (float)textureSize.Width, 0.5f / (float)textureSize.Height, 0f);

            // apply the source rect transform
            if (tb.SourceRect != null)
            {
                Rect srcRect = (Rect)tb.SourceRect;
                // With a 512×512 texture and SourceRect (128, 0, 256, 512), this adds an offset of
                // (0.25, 0) and a scale of (0.5, 1).
                uvTransform = uvTransform *
                              Matrix4.Translation((float)(srcRect.X / textureSize.Width),
                                                  (float)(srcRect.Y / textureSize.Height),
                                                  0f);
                uvTransform = uvTransform *
                              Matrix4.Scale((float)(srcRect.Width / textureSize.Width),
                                            (float)(srcRect.Height / textureSize.Height),
                                            1f);
            }

            // copy off the uv transform as the mask uv transform
            maskUvTransform = uvTransform;

            // apply the user-controlled uv transform
            uvTransform = uvTransform * FromWpfMatrix(tb.TextureTransform);
        }

        // unmasked textured brush
        if (brush is TextureBrush)
        {
            TextureBrush tb = (TextureBrush)brush;
            device.SetVertexShaderConstant(shaders.VertexShader, "color",
                                           new[] { 1f, 1f, 1f });
            device.BindPixelShader(shaders.Textured);
            device.SetTexture(0, ((Direct3DBitmap)tb.Texture).TextureHandle);
            device.SetPixelShaderConstant(shaders.Textured, "alpha", (float)tb.Alpha);
        }

        if (brush is ChromaKeyBrush)
        {
            ChromaKeyBrush cb = (ChromaKeyBrush)brush;
            device.SetVertexShaderConstant(shaders.VertexShader, "color",
                                           new[] { 1f, 1f, 1f });
            // Tolerance and Smoothing are passed to the shader unscaled as foregroundLimit and
            // backingLimit, whereas the CPU path multiplies them by its range constants.
            PixelShader shader = cb.Mask == null ? shaders.ChromaKeyed : shaders.ChromaKeyedMasked;
            device.BindPixelShader(shader);
            device.SetTexture(0, ((Direct3DBitmap)cb.Texture).TextureHandle);
            device.SetPixelShaderConstant(shader, "foregroundLimit", (float)cb.Tolerance);
            device.SetPixelShaderConstant(shader, "backingLimit", (float)cb.Smoothing);
            device.SetPixelShaderConstant(shader, "keyColorRgb", ColorToArray4(cb.KeyColor, 1f));
            if (cb.Mask != null)
            {
                device.SetTexture(1, ((Direct3DBitmap)cb.Mask).TextureHandle);
            }
        }

        // Non-texture brushes send identity matrices here, because both start as identity and only
        // the texture block changes them.
        device.SetVertexShaderConstant(shaders.VertexShader, "uvTransform", uvTransform.ToArray());
        device.SetVertexShaderConstant(shaders.VertexShader, "maskUvTransform", maskUvTransform.ToArray());
        device.DrawPrimitive(0, primitiveCount);
    }

    public void DrawRectangle(Rect rect, Brush brush)
    {
        // The world matrix scales by rect's width and height and translates to its X and Y, and it
        // is then combined with Transform; the quad is drawn as 2 triangles.
        var worldMatrix = Matrix4.Translation((float)rect.X, (float)rect.Y, 0f)
              * Matrix4.Scale((float)rect.Width, (float)rect.Height, 1f);

        FillGeometry(quadVB, FromWpfMatrix(this.Transform) * worldMatrix, 2, brush);
    }

    private Vertex PointToVertex(Point point, Vector mins, Vector maxs)
    {
        // Z = 1 places every vertex inside the projection's depth range of 0.001 to 1000. The
        // texture coordinate runs from 0 to 1 across the polygon's bounds, as over the quad.
        return new Vertex
                   {
                       X = (float)point.X,
                       Y = (float)point.Y,
                       Z = 1f,
                       Tx = (float)((point.X - mins.X) / (maxs.X - mins.X)),
                       Ty = (float)((point.Y - mins.Y) / (maxs.Y - mins.Y)),
                   };
    }

    public void DrawPolygon(Point[] points, Brush brush)
    {
        // The black brush drives only the stencil pass, where colour writes are off, so its colour
        // never reaches the target.
        var black = new SolidColorBrush(Colors.Black);

        // In the first pass, the stencil is cleared and every fan triangle is drawn with
        // EnableStencilInvert and colour writes disabled, so only the stencil changes.
        device.ClearStencilBuffer();
        device.EnableStencilInvert();
        device.SetColorWriteEnabled(false);
        // GeneratePolygonVertices is lazy, so each loop generates the vertices again, and
        // polygonVB is refilled from index 0 before each chunk is drawn; vertices.Length / 3 is
        // the triangle count.
        foreach (var chunk in GeneratePolygonVertices(points).Split(VertexBufferSize))
        {
            var vertices = chunk.ToArray();
            polygonVB.SetVertices(0, vertices);
            FillGeometry(polygonVB, FromWpfMatrix(this.Transform),
                         vertices.Length / 3, black);
        }

        // The second pass draws the same triangles with the real brush under the stencil test, and
        // DisableStencil then turns stenciling off for later draws.
        device.EnableStencilTest();
        device.SetColorWriteEnabled(true);
        foreach (var chunk in GeneratePolygonVertices(points).Split(VertexBufferSize))
        {
            var vertices = chunk.ToArray();
            polygonVB.SetVertices(0, vertices);
            FillGeometry(polygonVB, FromWpfMatrix(this.Transform), vertices.Length / 3, brush);
        }
        device.DisableStencil();
    }

    /// <summary>
    /// Builds a triangle fan around points[0], so n points give n − 2 triangles and 3(n − 2)
    /// vertices; for example, 5 points give (0,1,2), (0,2,3), (0,3,4) and 9 vertices. Fewer than 3
    /// points yield nothing, so DrawPolygon only clears the stencil.
    /// </summary>
    private IEnumerable<Vertex> GeneratePolygonVertices(Point[] points)
    {
        if (points.Length < 3)
            yield break;

        Vector mins = new Vector(points.Select(point => point.X).Min(),
                                 points.Select(point => point.Y).Min());
        Vector maxs = new Vector(points.Select(point => point.X).Max(),
                                 points.Select(point => point.Y).Max());
        for (int i = 2; i < points.Length; i++)
        {
            yield return PointToVertex(points[0], mins, maxs);
            yield return PointToVertex(points[i - 1], mins, maxs);
            yield return PointToVertex(points[i], mins, maxs);
        }
    }
}
