/*
 * Creates the Direct3D device for a window and compiles one vertex shader and five pixel shaders
 * from source text embedded in the assembly. It then hands out render targets and bitmaps from two
 * LRU pools keyed by size. Shaders is a single set passed to every render target, so all targets
 * draw with the same compiled programs on the same device. Objects must be freed through the
 * factory that made them: Free casts to the Direct3D types, so an object of any other type throws
 * InvalidCastException.
 */
using System;
using System.Reflection;
using D3D9Renderer;
using Matrix = System.Windows.Media.Matrix;

namespace Drawing2D.Direct3DRenderer;

public class Shaders
{
    public VertexShader VertexShader { get; set; }
    public PixelShader SolidColor { get; set; }
    public PixelShader Textured { get; set; }
    public PixelShader ChromaKeyed { get; set; }
    public PixelShader ChromaKeyedMasked { get; set; }
    public PixelShader Checkers { get; set; }
}

public class Direct3DFactory : IRenderFactory
{
    public static bool IsSupported { get { return Device.IsSupported(); } }

    private LRUPool<BufferSizeKey, Direct3DRenderTarget> rtPool;
    private LRUPool<BufferSizeKey, Direct3DBitmap> bitmapPool;
    private Device device;
    private Shaders shaders;

    public Direct3DFactory(IntPtr hWnd, long renderTargetPoolCapacity, long bitmapPoolCapacity)
    {
        device = new Device(hWnd);
        shaders = new Shaders();
        shaders.VertexShader = new VertexShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.vertexShader.vsh"), "VSMain");
        shaders.SolidColor = new PixelShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.solidColor.psh"), "PSMain");
        shaders.Textured = new PixelShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.textured.psh"), "PSMain");
        shaders.ChromaKeyed = new PixelShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.chromaKey.psh"), "PSMain");
        shaders.ChromaKeyedMasked = new PixelShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.maskedChromaKey.psh"), "PSMain");
        shaders.Checkers = new PixelShader(device, ReadResource("Drawing2D.Direct3DRenderer.Shaders.checkers.psh"), "PSMain");

        // Pool cost is 8 units per pixel for a render target and 4 units per pixel for a bitmap,
        // measured against the capacities passed in; for example, a 1920×1080 target costs
        // 16,588,800.
        rtPool = new LRUPool<BufferSizeKey, Direct3DRenderTarget>(
            renderTargetPoolCapacity,
            key => new Direct3DRenderTarget(device, shaders, key.Width, key.Height),
            key => key.Width * key.Height * 8);
        bitmapPool = new LRUPool<BufferSizeKey, Direct3DBitmap>(
            bitmapPoolCapacity,
            key => new Direct3DBitmap(device, key.Width, key.Height),
            key => key.Width * key.Height * 4);
    }
    public bool CanRender()
    {
        return device.ResetIfNeeded();
    }

    private static string ReadResource(string resource)
    {
        // GetManifestResourceStream returns null for an unknown name, and StreamReader then throws
        // ArgumentNullException, so a misspelled shader name fails in the constructor.
        using (var reader = new System.IO.StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource)))
        {
            var result = reader.ReadToEnd();
            reader.Close();
            return result;
        }
    }

    public IRenderTarget AllocRenderTarget(int width, int height)
    {
        var renderTarget = rtPool.Alloc(new BufferSizeKey(width, height));
        // A pooled target may come back with a transform set by its previous user, so every
        // allocation resets it to identity.
        renderTarget.Transform = Matrix.Identity;
        return renderTarget;
    }

    public IBitmap AllocBitmap(int width, int height)
    {
        return bitmapPool.Alloc(new BufferSizeKey(width, height));
    }

    public void Free(IRenderTarget renderTarget)
    {
        rtPool.Free((Direct3DRenderTarget)renderTarget);
    }

    public void Free(IBitmap bitmap)
    {
        bitmapPool.Free((Direct3DBitmap)bitmap);
    }
}
