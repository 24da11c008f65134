/*
 * Shows an image from an IImageProvider, fetching it at most once per rendered frame. The
 * provider's Invalidated event only sets a flag; a per-frame callback delivered through
 * RenderingEventManager then calls GetImage while the flag is set and requests a redraw. The image
 * fills the element's height, keeps its aspect ratio and is centred horizontally, and any overflow
 * is clipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MvvmLib.Animation;
using MvvmLib;

namespace ICanAnimate2.View
{
    public class LazyImage : FrameworkElement, IWeakEventListener
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(IImageProvider), typeof(LazyImage),
            new UIPropertyMetadata(null,
               (d, e) => { ((LazyImage)d).SourceChanged((IImageProvider)e.OldValue); }
            ));

        public IImageProvider Source
        {
            get {return (IImageProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public LazyImage()
        {
            // Passes a null source because the per-frame rendering event is global;
            // ReceiveWeakEvent below handles the calls that are delivered.
            RenderingEventManager.AddListener(null, this);
            this.SizeChanged +=new SizeChangedEventHandler(LazyImage_SizeChanged);
            RefreshStretching();
            this.ClipToBounds = true;
        }

        public bool ReceiveWeakEvent(Type managerType, object sender, System.EventArgs e)
        {
            if (managerType == typeof(RenderingEventManager))
            {
                CompositionTarget_Rendering(sender, e);
                return true;
            }
            return false;
        }

        private ImageSource image;
        /// <summary>
        /// Set by Source_Invalidated and SourceChanged and cleared on every frame, so several
        /// invalidations within one frame lead to a single GetImage.
        /// </summary>
        private bool invalidated = false;
        protected override Size MeasureOverride(Size availableSize)
        {
            var desired = availableSize;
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


        private Rect drawSize;
        /// <summary>
        /// Height fills the element, width follows the image's aspect ratio, and X centres the
        /// result. Example: a 400x300 image in a 100x150 element draws 200 wide at X = -50, and
        /// ClipToBounds crops 50 on each side. With no image or a zero size, the previous rectangle
        /// is kept.
        /// </summary>
        private void RefreshStretching()
        {
            // Compute the bounds to match the aspect ratio of the image
            if (image != null && ActualWidth != 0 && ActualHeight != 0)
            {
                drawSize = new Rect(0, 0, ActualHeight * image.Width / image.Height, ActualHeight);
                drawSize.X = -(drawSize.Width - ActualWidth) / 2.0;
            }
        }
        private void LazyImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshStretching();
        }
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // If Source is null the flag is simply cleared, so a later Source relies on
            // SourceChanged to set it again.
            if (Source != null && invalidated)
            {
                image = Source.GetImage();
                RefreshStretching();
                InvalidateVisual();
            }
            invalidated = false;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (image != null)
            {
                // Recomputed here so the draw rectangle matches the current ActualWidth and
                // ActualHeight.
                RefreshStretching();
                drawingContext.DrawImage(image, drawSize);
            }
        }
        void SourceChanged(IImageProvider oldValue)
        {
            // The old image is dropped at once. The new one is fetched on the next frame, because
            // invalidated is set at the end of this method.
            image = null;
            InvalidateVisual();
            if (oldValue != null)
            {
                oldValue.Invalidated -= Source_Invalidated;
            }
            if (Source != null)
            {
                Source.Invalidated += Source_Invalidated;
            }
            invalidated = true;
        }
        void Source_Invalidated(object sender, EventArgs e)
        {
            invalidated = true;
        }
    }
}
