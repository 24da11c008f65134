/*
 * Draws a large image supplied by an IPagedImageProvider in fixed-size pages, fetching only the
 * pages inside the visible part of the control. On each render the visible region from
 * VirtualScrollHelper is converted into source-pixel coordinates and the page grid covering it is
 * enumerated. Every page is filled into one shared GDI+ bitmap, copied into a WPF bitmap allocated
 * from the cache, and drawn at its pixel position. Changes to the source, page size or offset, and
 * the source's InvalidateImage event, all trigger a repaint.
 */
using ICanAnimate2.Model;
using MvvmLib;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System;
using ICanAnimate2.View2;
using System.Windows.Controls;

namespace ICanAnimate2.View
{
    public class WindowedImage : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IPagedImageProvider), typeof(WindowedImage), new UIPropertyMetadata(null,
                (d, e) => { ((WindowedImage)d).SourceChanged((IPagedImageProvider)e.OldValue); }));

        public static readonly DependencyProperty PageWidthProperty =
            DependencyProperty.Register("PageWidth", typeof(int), typeof(WindowedImage),
                                            new UIPropertyMetadata(256, (d, e) => ((WindowedImage)d).PageSizeChanged()));

        public static readonly DependencyProperty PageHeightProperty =
            DependencyProperty.Register("PageHeight", typeof(int), typeof(WindowedImage),
                                            new UIPropertyMetadata(256, (d, e) => ((WindowedImage)d).PageSizeChanged()));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(Vector), typeof(WindowedImage),
                                            new UIPropertyMetadata(new Vector(0, 0), (d, e) => ((WindowedImage)d).OffsetChanged()));

        private WpfBitmapCache bmpCache = new WpfBitmapCache(PixelFormats.Bgra32);
        /// <summary>
        /// Scratch GDI+ page that every page in a frame is filled into before copying; it is
        /// recreated whenever PageWidth or PageHeight changes.
        /// </summary>
        private Bitmap pageBmp;

        private VirtualScrollHelper virtualScrollHelper;

        public WindowedImage()
        {
            virtualScrollHelper = new VirtualScrollHelper(this);
            // Property-changed callbacks don't run for default values, so the bitmap for the
            // default 256 by 256 page is created here.
            PageSizeChanged();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Source != null && Source.SourceWidth > 0 && Source.SourceHeight > 0)
            {
                var visibleRegion = virtualScrollHelper.GetVisibleRegion();
                if (!visibleRegion.IsEmpty)
                {
                    // Stretches the whole source to fit the control. For example, a
                    // 1024-pixel-wide source in a 512-wide control gives ScaleX 0.5, so everything
                    // below is drawn in source pixels.
                    var scale = new ScaleTransform(ActualWidth / (Source.SourceWidth)
                                                , ActualHeight / (Source.SourceHeight));

                    drawingContext.PushTransform(scale);

                    // Converts the visible region back to source pixels and removes the scroll
                    // offset, so the page grid is computed in unshifted source coordinates.
                    visibleRegion.Scale(1 / scale.ScaleX, 1 / scale.ScaleY);
                    visibleRegion.Offset(-Offset);

                    bmpCache.StartFrame();

                    foreach (var page in PagesForRegion(visibleRegion))
                    {
                        var pixelX = page.Item1 * PageWidth;
                        var pixelY = page.Item2 * PageHeight;

                        // The same bitmap is refilled for every page, so its pixels must be copied
                        // out before the next iteration overwrites them.
                        Source.FillPage(pageBmp, pixelX, pixelY);

                        var wpfBmp = bmpCache.Alloc(PageWidth, PageHeight);
                        CopyPixels(pageBmp, wpfBmp);

                        var dest = new Rect(pixelX, pixelY, PageWidth, PageHeight);
                        // Offset is added after the scale is pushed, so it is measured in source
                        // pixels rather than control pixels.
                        dest.Offset(Offset);
                        drawingContext.DrawImage(wpfBmp, dest);
                    }
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Copies all rows in one block, which requires source and target to have the same size and
        /// row stride. Format32bppArgb and Bgra32 both store four bytes per pixel in blue, green,
        /// red, alpha order.
        /// </summary>
        static void CopyPixels(System.Drawing.Bitmap source, WriteableBitmap target)
        {
            var sourceData = source.LockBits(new Rectangle(0, 0, source.Width, source.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, source.PixelFormat);

            target.Lock();

            NativeMethods.CopyMemory(target.BackBuffer, sourceData.Scan0, (uint)(sourceData.Stride * sourceData.Height));
            target.AddDirtyRect(new System.Windows.Int32Rect(0, 0, source.Width, source.Height));

            target.Unlock();

            source.UnlockBits(sourceData);
        }

        /// <summary>
        /// Yields every page column and row overlapping the region, row by row. With 256-pixel
        /// pages, a region from x 300 to 700 gives columns 1 and 2, since 300/256 is 1 and 700/256
        /// is 2.
        /// </summary>
        IEnumerable<Tuple<int, int>> PagesForRegion(Rect region)
        {
            var xFirst = (int)region.X / PageWidth;
            var xLast = (int)region.Right / PageWidth;
            var yFirst = (int)region.Y / PageHeight;
            var yLast = (int)region.Bottom / PageHeight;

            for (int y = yFirst; y <= yLast; y++)
                for (int x = xFirst; x <= xLast; x++)
                    yield return new Tuple<int, int>(x, y);
        }

        /// <summary>
        /// Moves the InvalidateImage subscription from the old source to the new one, so only the
        /// current source triggers repaints.
        /// </summary>
        void SourceChanged(IPagedImageProvider oldSource)
        {
            if (oldSource != null)
                oldSource.InvalidateImage -= Source_InvalidateImage;

            if (Source != null)
                Source.InvalidateImage += Source_InvalidateImage;

            InvalidateVisual();
        }

        void Source_InvalidateImage(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        void PageSizeChanged()
        {
            pageBmp = new Bitmap(PageWidth, PageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            InvalidateVisual();
        }

        void OffsetChanged()
        {
            InvalidateVisual();
        }

        public IPagedImageProvider Source
        {
            get { return (IPagedImageProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public int PageWidth
        {
            get { return (int)GetValue(PageWidthProperty); }
            set { SetValue(PageWidthProperty, value); }
        }

        public int PageHeight
        {
            get { return (int)GetValue(PageHeightProperty); }
            set { SetValue(PageHeightProperty, value); }
        }

        public Vector Offset
        {
            get { return (Vector)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        static class NativeMethods
        {
            [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
            public static extern void CopyMemory(IntPtr Destination, IntPtr Source, uint Length);
        }
    }
}
