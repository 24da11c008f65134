/*
 * The software renderer: render targets and bitmaps are 32bpp ARGB System.Drawing bitmaps, lent
 * from two LRU pools keyed by size like Direct3DFactory's. It can always render. Objects must be
 * freed through the factory that made them: Free casts to the GDI types.
 */
using System.Windows.Media;

namespace Drawing2D.GDIRenderer;

public class GDIRenderFactory : IRenderFactory
{
    private LRUPool<BufferSizeKey, GDIRenderTarget> rtPool;
    private LRUPool<BufferSizeKey, GDIBitmap> bitmapPool;

    public GDIRenderFactory(long renderTargetPoolCapacity, long bitmapPoolCapacity)
    {
        // Both cost 4 units per pixel, the bytes of one 32-bit bitmap.
        rtPool = new LRUPool<BufferSizeKey, GDIRenderTarget>(
            renderTargetPoolCapacity,
            key => new GDIRenderTarget(key.Width, key.Height),
            key => key.Width * key.Height * 4);
        bitmapPool = new LRUPool<BufferSizeKey, GDIBitmap>(
            bitmapPoolCapacity,
            key => new GDIBitmap(key.Width, key.Height),
            key => key.Width * key.Height * 4);
    }

    public bool CanRender()
    {
        return true;
    }

    public IRenderTarget AllocRenderTarget(int width, int height)
    {
        var renderTarget = rtPool.Alloc(new BufferSizeKey(width, height));
        // As in Direct3DFactory, a pooled target may come back with its last user's transform.
        renderTarget.Transform = Matrix.Identity;
        return renderTarget;
    }

    public IBitmap AllocBitmap(int width, int height)
    {
        return bitmapPool.Alloc(new BufferSizeKey(width, height));
    }

    public void Free(IRenderTarget renderTarget)
    {
        rtPool.Free((GDIRenderTarget)renderTarget);
    }

    public void Free(IBitmap bitmap)
    {
        bitmapPool.Free((GDIBitmap)bitmap);
    }
}
