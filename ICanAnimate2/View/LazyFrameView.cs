/*
 * Displays a frame pulled on demand from an ILazyFrameProvider. Setting Source subscribes to the
 * provider's Invalidated event and recreates a VirtualScrollHelper, and each invalidation triggers
 * a re-render. OnRender skips all work when SourceSize is not positive or the helper reports no
 * visible region. Otherwise it has the provider paint into a temporary GDI+ bitmap of SourceSize,
 * copies the raw pixels into a cached WriteableBitmap, and stretches that bitmap over the
 * element's actual size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MvvmLib;
using GDI = System.Drawing;

namespace ICanAnimate2.View
{
    public class LazyFrameView : FrameworkElement
    {
        /// <summary>
        /// Defaults to 640 by 480. Changing it forces a re-render, which reallocates the cached
        /// bitmap once its size no longer matches.
        /// </summary>
        public static readonly DependencyProperty SourceSizeProperty =
            DependencyProperty.Register("SourceSize", typeof(Size), typeof(LazyFrameView),
            new UIPropertyMetadata(new Size(640, 480),
                (d, e) => { ((LazyFrameView)d).InvalidateVisual(); }
            ));

        public Size SourceSize
        {
            get { return (Size)GetValue(SourceSizeProperty); }
            set { SetValue(SourceSizeProperty, value); }
        }

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ILazyFrameProvider), typeof(LazyFrameView),
            new UIPropertyMetadata(null,
               (d, e) => { ((LazyFrameView)d).SourceChanged((ILazyFrameProvider)e.OldValue); }
            ));

        public ILazyFrameProvider Source
        {
            get {return (ILazyFrameProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public LazyFrameView()
        {
        }

        WriteableBitmap wpfImage;
        VirtualScrollHelper scrollHelper;
        static class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        }
        /// <summary>
        /// Copies a whole GDI+ bitmap into a WriteableBitmap by a raw memory move, so both must
        /// have the same dimensions and 4-byte pixels; 32bpp ARGB and Bgr32 share the B,G,R byte
        /// order. For 640 by 480, Stride is 2560 and 1,228,800 bytes are moved. Both buffers stay
        /// locked during the copy and are unlocked in reverse order.
        /// </summary>
        static void CopyPixels(GDI.Bitmap source, WriteableBitmap target)
        {
            GDI.Imaging.BitmapData bmData = source.LockBits(new GDI.Rectangle(0, 0, source.Width, source.Height),
                GDI.Imaging.ImageLockMode.ReadOnly, source.PixelFormat);
            target.Lock();
            NativeMethods.CopyMemory(target.BackBuffer, bmData.Scan0,
                (uint)(bmData.Stride * bmData.Height));
            // Marks the full area as changed so WPF picks up the new back buffer on Unlock.
            target.AddDirtyRect(new System.Windows.Int32Rect(0, 0, source.Width, source.Height));
            target.Unlock();
            source.UnlockBits(bmData);
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Source != null)
            {
                // scrollHelper is created in SourceChanged, which runs whenever Source becomes
                // non-null, so it exists here. An empty visible region means the element is out of
                // view, and the provider is then not asked for pixels.
                if (SourceSize.Width > 0 && SourceSize.Height > 0 && !scrollHelper.GetVisibleRegion().IsEmpty)
                {
                    // Reallocates only on a size change. WriteableBitmap.Width is in 96-dpi units,
                    // so with the 96 dpi used here it equals the pixel size being compared.
                    if (wpfImage == null || wpfImage.Width != SourceSize.Width || wpfImage.Height != SourceSize.Height)
                    {
                        wpfImage = new WriteableBitmap((int)SourceSize.Width, (int)SourceSize.Height, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
                    }
                    // Fetch data from the source
                    GDI.Bitmap gdiImage = new GDI.Bitmap((int)SourceSize.Width, (int)SourceSize.Height, GDI.Imaging.PixelFormat.Format32bppArgb);
                    Source.GetImage(gdiImage);
                    // Write to WPF
                    CopyPixels(gdiImage, wpfImage);
                    // The GDI+ bitmap lives for a single render and is disposed right after the
                    // copy; only the WPF bitmap is kept between renders.
                    gdiImage.Dispose();
                    // Render
                    drawingContext.DrawImage(wpfImage, new Rect(0, 0, ActualWidth, ActualHeight));
                }
            }
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            var desired = availableSize;

            // When a dimension is unconstrained (for example inside a horizontal StackPanel), the
            // desired size falls back to the explicit Width or Height, or 0 when unset; otherwise
            // the element takes all the space offered.
            if (double.IsPositiveInfinity(availableSize.Width))
                desired.Width = double.IsNaN(Width) ? 0.0 : Width;
            if (double.IsPositiveInfinity(availableSize.Height))
                desired.Height = double.IsNaN(Height) ? 0.0 : Height;
            return desired;
        }
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
        void SourceChanged(ILazyFrameProvider oldValue)
        {
            if (oldValue != null)
            {
                oldValue.Invalidated -= Source_Invalidated;
            }
            if (Source != null)
            {
                Source.Invalidated += Source_Invalidated;
            }
            // The old helper is disposed and a new one made on every Source change, including a
            // change to null.
            if (scrollHelper != null)
                scrollHelper.Dispose();
            scrollHelper = new VirtualScrollHelper(this);
            InvalidateVisual();
        }
        void Source_Invalidated(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }
}
