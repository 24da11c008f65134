/*
 * Draws a frame ruler, doing the work only for the part that is visible inside the nearest
 * enclosing ScrollViewer. KVirtualScrollHelper finds that viewer, redraws the ruler on each scroll
 * and maps the viewport into the ruler's own coordinates. OnRender then draws one tick per frame
 * across that span, with every Nth tick strong and labelled. Changing PixelsPerSecond or Fps
 * triggers a redraw.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace TimelineLib
{
    public class TimelineTickControl : Control
    {
        /// <summary>
        /// Strong ticks are spaced at least this many pixels apart, so their labels do not crowd
        /// each other.
        /// </summary>
        const double StrongTickMinSpace = 50;
        const double LabelFontSize = 12;

        private KVirtualScrollHelper virtualScrollHelper;

        Pen strongPen;
        Pen normalPen;
        Brush strongBrush;
        Brush normalBrush;
        Canvas canvas = new Canvas();
        UIElementCollection visualChildren;

        public TimelineTickControl()
        {
            ShowLabels = true;
            LabelsAreFrameNumbers = true;
            virtualScrollHelper = new KVirtualScrollHelper(this);
            strongBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC));
            normalBrush = new SolidColorBrush(Color.FromRgb(0xEE, 0xEE, 0xEE));
            strongPen = new Pen(strongBrush, 1);
            normalPen = new Pen(normalBrush, 1);
            visualChildren = new UIElementCollection(this, this);
        }

        public bool ShowLabels { get; set; }
        public bool LabelsAreFrameNumbers { get; set; }

        protected override int VisualChildrenCount
        {
            get
            {
                return visualChildren.Count;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            return visualChildren[index];
        }

        double pixelsPerSecond = 500;
        public double PixelsPerSecond
        {
            get { return pixelsPerSecond; }
            set { pixelsPerSecond = value; InvalidateVisual(); }
        }

        double fps = 12;
        public double Fps
        {
            get { return fps; }
            set { fps = value; InvalidateVisual(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var rect = virtualScrollHelper.GetVisibleRegion();
            // Filling the visible region with a transparent brush makes it hit-testable, so
            // presses on empty ruler space still reach the mouse handlers.
            drawingContext.DrawRectangle(new SolidColorBrush(Colors.Transparent), null, rect);
            double pixelsPerTick = PixelsPerSecond / Fps;
            int ticksPerStrongTick = 1;
            // The strong-tick interval doubles until it spans at least 50 pixels: at 500 pixels
            // per second and 12 fps a frame is about 41.7 pixels wide, so every 2nd frame is
            // strong.
            while (ticksPerStrongTick * pixelsPerTick < StrongTickMinSpace)
                ticksPerStrongTick *= 2;

            // Drawing starts at the frame at or left of the visible region's left edge and stops
            // once x passes the right edge: rect.X = 100 with 41.7-pixel frames gives frame 2 at x
            // ≈ 83.3.
            int frameIndex = (int)(rect.X / pixelsPerTick);
            double x = frameIndex * pixelsPerTick;
            while (x < rect.Right)
            {
                if (frameIndex % ticksPerStrongTick == 0)
                    DrawStrongTick(drawingContext, x, frameIndex);
                else
                    DrawNormalTick(drawingContext, x);
                x += pixelsPerTick;
                frameIndex++;
            }
        }

        void DrawNormalTick(DrawingContext drawingContext, double x)
        {
            // With labels shown, lines start 14 pixels down to leave room for the label row drawn
            // at y = 1.
            drawingContext.DrawLine(normalPen, new Point(x, ShowLabels ? 14 : 0), new Point(x, ActualHeight));
        }

        void DrawStrongTick(DrawingContext drawingContext, double x, int frameIndex)
        {
            drawingContext.DrawLine(strongPen, new Point(x, ShowLabels ? 14 : 0), new Point(x, ActualHeight));

            if (ShowLabels)
            {
                if (LabelsAreFrameNumbers)
                {
                    FormattedText label = new FormattedText(frameIndex.ToString(), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), LabelFontSize, TextBrush);
                    drawingContext.DrawText(label, new Point(x - label.Width / 2, 1));
                }
                else
                {
                    // Time labels are seconds with two decimals; frame 6 at 12 fps shows 0.50.
                    double seconds = frameIndex / Fps;
                    FormattedText label = new FormattedText(string.Format("{0:0.00}", seconds), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), LabelFontSize, TextBrush);
                    drawingContext.DrawText(label, new Point(x - label.Width / 2, 1));
                }
            }
        }

        readonly static Brush TextBrush = new SolidColorBrush(Color.FromRgb(0xAA, 0xAA, 0xAA));
    }

    public class TrackButton : ContentControl
    {
        static TrackButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TrackButton), new FrameworkPropertyMetadata(typeof(TrackButton)));
        }
        public TrackButton()
        {
            // A 1-pixel bottom margin keeps stacked track buttons visibly apart.
            Margin = new Thickness(0, 0, 0, 1);
        }
    }

    public class KVirtualScrollHelper : IDisposable
    {
        private FrameworkElement element;
        public KVirtualScrollHelper(FrameworkElement element)
        {
            this.element = element;
        }

        private void RefreshContainer()
        {
            // The old viewer is unsubscribed first, so an element that has been moved elsewhere is
            // not redrawn by a viewer it has left.
            if (container != null)
                container.ScrollChanged -= container_ScrollChanged;
            container = Helpers.FindVisualAncestor<ScrollViewer>(element);
            if (container != null)
            {
                container.ScrollChanged += container_ScrollChanged;
            }
        }

        private bool ContainerNeedsRefresh()
        {
            // The search is redone when no viewer has been found yet or the element has moved out
            // of the previous one; with no viewer present, it is retried on every call.
            if (container == null)
                return true;
            else if (!container.IsAncestorOf(element))
                return true;
            else
                return false;
        }

        void container_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            element.InvalidateVisual();
        }

        /// <summary>
        /// Unhooks the viewer, so it no longer redraws the element.
        /// </summary>
        public void Dispose()
        {
            if (container != null)
                container.ScrollChanged -= container_ScrollChanged;
            container = null;
        }

        private ScrollViewer container;
        public Rect GetVisibleRegion()
        {
            if (ContainerNeedsRefresh())
                RefreshContainer();

            // Without an enclosing viewer the whole element counts as visible.
            if (container == null)
                return new Rect(0, 0, element.ActualWidth, element.ActualHeight);

            // The viewport rectangle is mapped into the element's coordinates and clipped to its
            // bounds: for an element at the content origin, a 400-pixel-wide viewport scrolled
            // 1000 pixels over a 3000-pixel element yields x from 1000 to 1400.
            Rect rect = container.TransformToDescendant(element).TransformBounds(new Rect(0, 0, container.ViewportWidth, container.ViewportHeight));

            return Rect.Intersect(rect, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
    }
}
