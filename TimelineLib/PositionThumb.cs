/*
 * Draws the playhead line: an 8-pixel-wide element stretched to full height, whose left margin is
 * set by the timeline to place it. It paints a 5-pixel black band and, over it, a 3-pixel
 * orange-to-yellow-to-orange bar centred on the same x, so the bar shows a dark outline on each
 * side.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace TimelineLib
{
    public class PositionThumb : Control
    {
        const double TotalWidth = 8;
        const double BarWidth = 3;
        const double ShadowWidth = 5;

        public PositionThumb()
        {
            Width = TotalWidth;
            Height = double.NaN;
            // Left alignment makes Margin.Left the distance from the container's left edge, which
            // is how RefreshThumb positions it.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Not hit-testable, so clicks on the line reach the tracks and ruler underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            LinearGradientBrush brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 137, 0), 0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 238, 0), 0.5));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, 255, 137, 0), 1));

            double centerX = ActualWidth / 2;
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(255, 0, 0, 0)), null, new Rect(centerX - ShadowWidth / 2, 0, ShadowWidth, ActualHeight));
            drawingContext.DrawRectangle(brush, null, new Rect(centerX - BarWidth / 2, 0, BarWidth, ActualHeight));
        }
    }
}
