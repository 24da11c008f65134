/*
 * Moves pixels between System.Drawing bitmaps and the Drawing2D IBitmap and IRenderTarget types.
 * It locks the whole GDI bitmap in its own pixel format and hands the raw Scan0 pointer across.
 * Lock returns a handle whose Dispose unlocks, so each copy runs inside a using block that keeps
 * the bits locked only for the transfer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Drawing2D;

namespace ICanAnimate2.Rendering
{
    public static class GDIInterop
    {
        class GDILockHandle : IDisposable
        {
            private Bitmap bitmap;
            private BitmapData data;
            private bool isDisposed;

            public GDILockHandle(Bitmap bitmap, BitmapData data)
            {
                this.bitmap = bitmap;
                this.data = data;
            }

            public BitmapData BitmapData
            {
                get { return data; }
            }

            public void Dispose()
            {
                // The flag makes a second Dispose a no-op, so UnlockBits runs once per lock.
                if (!isDisposed)
                {
                    bitmap.UnlockBits(data);
                    isDisposed = true;
                }
            }
        }

        private static GDILockHandle Lock(Bitmap bitmap, ImageLockMode lockMode)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), lockMode, bitmap.PixelFormat);
            return new GDILockHandle(bitmap, data);
        }

       
        public static void CopyFromGDI(Bitmap source, IBitmap destination )
        {

            using (var lockHandle = Lock(source, ImageLockMode.ReadOnly))
            {
                // Only the 24-bit format and the three 32-bit formats are mapped; any other format
                // leaves destination unchanged.
                if (source.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    destination.SetPixels(lockHandle.BitmapData.Scan0, lockHandle.BitmapData.Stride, BufferPixelFormat.Rgb24);
                }
                else if (source.PixelFormat == PixelFormat.Format32bppArgb ||
                         source.PixelFormat == PixelFormat.Format32bppPArgb ||
                         source.PixelFormat == PixelFormat.Format32bppRgb)
                {
                    destination.SetPixels(lockHandle.BitmapData.Scan0, lockHandle.BitmapData.Stride, BufferPixelFormat.Argb32);
                }
            }
        }

        public static void CopyToGDI( IRenderTarget source, Bitmap destination )
        {
            using (var lockHandle = Lock(destination, ImageLockMode.WriteOnly))
            {
                // No stride or format is passed, so Copy writes into whatever layout the bitmap's
                // own pixel format and stride define.
                source.Copy(lockHandle.BitmapData.Scan0);
            }
        }
    }
}
