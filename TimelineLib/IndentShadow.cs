/*
 * Draws an inset shadow over whatever lies beneath it. Four 8-pixel gradient bands run from
 * half-transparent black at each edge to fully transparent inward, and where the bands overlap the
 * corners come out darker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TimelineLib
{
    public class IndentShadow : ContentControl
    {
        private Brush topBrush;
        private Brush bottomBrush;
        private Brush leftBrush;
        private Brush rightBrush;

        public IndentShadow()
        {
            // Hit testing is off so mouse input passes through the shadow to the content below.
            IsHitTestVisible = false;
            Color black = Color.FromArgb(128, 0, 0, 0);
            Color transparent = Color.FromArgb(0, 0, 0, 0);
            // An angle of 90 runs the gradient top to bottom and 0 runs it left to right, so
            // swapping the stop order puts the dark end on the opposite edge.
            topBrush = new LinearGradientBrush(black, transparent, 90);
            bottomBrush = new LinearGradientBrush(transparent, black, 90);
            leftBrush = new LinearGradientBrush(black, transparent, 0);
            rightBrush = new LinearGradientBrush(transparent, black, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double size = 8;
            drawingContext.DrawRectangle(topBrush, null, new Rect(0, 0, ActualWidth, size));
            drawingContext.DrawRectangle(bottomBrush, null, new Rect(0, ActualHeight - size, ActualWidth, size));
            drawingContext.DrawRectangle(leftBrush, null, new Rect(0, 0, size, ActualHeight));
            drawingContext.DrawRectangle(rightBrush, null, new Rect(ActualWidth - size, 0, size, ActualHeight));
        }
    }
}
