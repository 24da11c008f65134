/*
 * Displays frames from an ILiveImageProvider through two buffers sized to the provider: a GDI+
 * bitmap that the provider fills and a WriteableBitmap that WPF draws. Setting Source sizes the
 * buffers, subscribes to the provider's Invalidate event and schedules a render. Each render asks
 * the provider to fill the GDI+ bitmap and copies the pixels across only when it reports success.
 * It then stretches the WPF bitmap over the element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using GDI = System.Drawing;

namespace ICanAnimate2.View
{
    public class LiveImage : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ILiveImageProvider), typeof(LiveImage),
            new UIPropertyMetadata(null,
               (d, e) => { ((LiveImage)d).SourceChanged((ILiveImageProvider)e.OldValue); }
            ));

        public ILiveImageProvider Source
        {
            get {return (ILiveImageProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public LiveImage()
        {
        }

        GDI.Bitmap gdiImage = null;
        WriteableBitmap wpfImage = null;
        /// <summary>
        /// Starts true so the first render after Source is set fills the image.
        /// </summary>
        bool isInvalid = true;
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (isInvalid && Source != null)
            {
                // When FillImage returns false, the WPF bitmap keeps its last contents, which are
                // drawn again.
                if (Source.FillImage(gdiImage))
                {
                    // Write to WPF
                    CopyPixels(gdiImage, wpfImage);
                }
            }
            drawingContext.DrawImage(wpfImage, new Rect(0, 0, ActualWidth, ActualHeight));
        }
        void Invalidate()
        {
            isInvalid = true;
            InvalidateVisual();
        }
        /// <summary>
        /// Buffers are replaced only when the requested size differs. The old GDI+ bitmap is
        /// disposed first, while the WriteableBitmap is simply replaced.
        /// </summary>
        void UpdateSizesIfNeeded(int width, int height)
        {
            if (gdiImage == null || gdiImage.Width != width || gdiImage.Height != height)
            {
                if (gdiImage != null)
                {
                    gdiImage.Dispose();
                    gdiImage = null;
                }
                // 32bpp RGB matches Bgr32 byte for byte, which the raw copy in CopyPixels relies
                // on.
                gdiImage = new GDI.Bitmap(width, height, GDI.Imaging.PixelFormat.Format32bppRgb);
            }
            if (wpfImage == null || wpfImage.Width != width || wpfImage.Height != height)
            {
                wpfImage = new WriteableBitmap(
                    Source.GetWidth(), Source.GetHeight(), 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
            }
        }
        void SourceChanged(ILiveImageProvider oldValue)
        {
            if (oldValue != null)
            {
                oldValue.Invalidate -= Invalidate;
            }
            if (Source != null)
            {
                // Buffers are sized before subscribing so the first Invalidate renders into
                // correctly sized images. Setting Source to null only unsubscribes and leaves the
                // buffers in place.
                UpdateSizesIfNeeded(Source.GetWidth(), Source.GetHeight());
                Source.Invalidate += Invalidate;
                Invalidate();
            }
        }

        static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        }
        /// <summary>
        /// Moves Stride*Height bytes directly, so source and target dimensions must agree; for
        /// example, 320x240 at 4 bytes per pixel moves 307,200 bytes.
        /// </summary>
        static void CopyPixels(GDI.Bitmap source, WriteableBitmap target)
        {
            GDI.Imaging.BitmapData bmData = source.LockBits(new GDI.Rectangle(0, 0, source.Width, source.Height),
                GDI.Imaging.ImageLockMode.ReadOnly, source.PixelFormat);
            target.Lock();
            NativeMethods.CopyMemory(target.BackBuffer, bmData.Scan0, 
                (uint)(bmData.Stride * bmData.Height));
            target.AddDirtyRect(new System.Windows.Int32Rect(0, 0, source.Width, source.Height));
            target.Unlock();
            source.UnlockBits(bmData);
        }
    }
}
