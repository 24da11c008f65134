/*
 * Turns two screen points into a matrix that stretches the unit square over the rectangle they
 * span in drawing space.
 */
using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.ViewModel.EditorOverlayDrawing
{
    public static class DrawingHelpers
    {
        public static Matrix TransformForPoints(Point startPoint, Point currentPoint, Matrix screenToDrawing)
        {
            var drawingStart = startPoint * screenToDrawing;
            var drawingCurrent = currentPoint * screenToDrawing;
            // Rect orders the corners itself, so a drag up or left still gives a non-negative
            // size: drawing points (10,20) and (4,30) give X 4, Y 20, width 6, height 10.
            var rect = new Rect(drawingStart, drawingCurrent);
            var matrix = new Matrix();
            matrix.Scale(rect.Width, rect.Height);
            matrix.Translate(rect.X, rect.Y);
            return matrix;
        }
    }
}
