/*
 * Defines editable mask shapes and a polygon implementation whose vertices serve directly as its
 * drag handles, with hit testing done through a WPF path geometry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public abstract class MaskShape
    {
        public abstract MaskShape Clone();
        public abstract bool HitTest(Point point);
        public abstract Rect Bounds();
        public abstract void Transform(Matrix matrix);

        // returned points are relative
        public abstract IEnumerable<Point> Handles();
        public abstract void MoveHandle(int handleIndex, Vector offset);
    }

    public class PolygonMaskShape : MaskShape
    {
        public List<Point> Points { get; private set; }
        public PolygonMaskShape()
        {
            Points = new List<Point>();
        }
        public override MaskShape Clone()
        {
            // Point is a value type, so the copied list makes the clone fully independent of the
            // original.
            return new PolygonMaskShape { Points = new List<Point>(Points) };
        }
        public override Rect Bounds()
        {
            // Needs at least one point, because Min and Max throw on an empty sequence.
            double minX = Points.Select(p => p.X).Min();
            double maxX = Points.Select(p => p.X).Max();
            double minY = Points.Select(p => p.Y).Min();
            double maxY = Points.Select(p => p.Y).Max();
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        public override void Transform(Matrix matrix)
        {
            // Builds a new list, so a list read from Points earlier keeps the untransformed
            // points.
            Points = Points.Select(x => Point.Multiply(x, matrix)).ToList();
        }
        public override bool HitTest(Point point)
        {
            if (Points.Count == 0)
                return false;

            var figure = new PathFigure();
            figure.StartPoint = Points[0];
            for (int i = 1; i < Points.Count; ++i)
            {
                // The segments are unstroked because only the fill area matters for the test. The
                // closed figure joins the last point back to the first.
                figure.Segments.Add(new LineSegment(Points[i], false));
            }
            figure.IsClosed = true;

            var geom = new PathGeometry();
            geom.Figures.Add(figure);
            return geom.FillContains(point, 0.0, ToleranceType.Absolute);
        }
        public override IEnumerable<Point> Handles()
        {
            // Returns a copy, so callers cannot change the polygon through it.
            return Points.ToList();
        }
        public override void MoveHandle(int handleIndex, Vector offset)
        {
            // The handle index is the vertex index; an index out of range throws.
            Points[handleIndex] += offset;
        }
    }
}
