using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    public class TextObject : DrawingObject
    {
        public const double Height = 1;

        public TextObject()
        {
            FontFamily = new ReactiveModel.Value<string>(System.Drawing.FontFamily.GenericSansSerif.Name);
        }

        public override DrawingObject Copy()
        {
            TextObject r = new TextObject();
            CopyMembers(r);
            r.Text = Text;
            r.FontFamily.Current = FontFamily.Current;
            return r;
        }

        public string Text { get; set; }
        public ReactiveModel.Value<string> FontFamily { get; set; }

        public double GetWidth()
        {
            return MeasureString.Measure(Text, FontFamily.Current, Height);
        }

        public double GetWidth(int numChars)
        {
            return MeasureString.Measure(Text.Substring(0, numChars), FontFamily.Current, Height);
        }

        private Rect ObjectSpaceBounds()
        {
            return new Rect(0, 0, GetWidth(), Height);
        }

        public Tuple<bool, int> CaretHitTest(Point drawingSpacePoint, int frame)
        {
            var drawingMatrix = GetKeyFrame(frame).GetMatrix();
            drawingMatrix.Invert();
            Point objectPoint = Point.Multiply(drawingSpacePoint, drawingMatrix);
            if (Text.Length == 0 || !ObjectSpaceBounds().Contains(objectPoint))
                return new Tuple<bool, int>(false, -1);
            int left = 0;
            for (int i = 1; i < Text.Length; ++i)
            {
                if (GetWidth(i) < objectPoint.X)
                    left = i;
            }
            double leftBound = GetWidth(left);
            double rightBound = GetWidth(left + 1);
            int caret = (objectPoint.X - leftBound) / (rightBound - leftBound) < 0.5 ? left : left + 1;
            return new Tuple<bool, int>(true, caret);
        }

        protected override bool HitTestObjectSpace(Point point)
        {
            return ObjectSpaceBounds().Contains(point);
        }

        public override Rect DrawingSpaceBounds(int frame)
        {
            return Rect.Transform(ObjectSpaceBounds(), GetKeyFrame(frame).GetMatrix());
        }

        public override IList<Point> Handles()
        {
            return new List<Point>(); 
        }

        public override void MoveHandle(int handleIndex, Vector offset)
        {
        }
    }

    public class EllipseObject : DrawingObject
    {
        public static readonly Rect BoundingRect = new Rect(0, 0, 1, 1);

        protected override bool HitTestObjectSpace(Point point)
        {
            return (point - new Point(0.5, 0.5)).Length <= 0.5;
        }

        public override Rect DrawingSpaceBounds(int frame)
        {
            return Rect.Transform(BoundingRect, GetKeyFrame(frame).GetMatrix());
        }

        public override IList<Point> Handles()
        {
            return new List<Point>();
        }

        public override void MoveHandle(int handleIndex, Vector offset)
        {
            return;
        }

        public override DrawingObject Copy()
        {
            EllipseObject r = new EllipseObject();
            CopyMembers(r);
            return r;
        }
    }

    public class PathObject : DrawingObject
    {
        public PathObject()
        {
            Segments = new List<DrawingPathSegment>();
            IsClosed = false;
        }

        public override DrawingObject Copy()
        {
            PathObject r = new PathObject();
            CopyMembers(r);
            r.IsClosed = IsClosed;
            r.StartPoint = StartPoint;
            foreach (var seg in Segments)
                r.Segments.Add(seg.Copy());
            return r;
        }

        public bool IsClosed { get; set; }
        public Point StartPoint { get; set; }
        public List<DrawingPathSegment> Segments { get; private set; }

        public static PathObject CreateRectangle()
        {
            PathObject obj = new PathObject();
            obj.StartPoint = new Point(0, 0);
            obj.Segments.Add(new LinePathSegment { EndPoint = new Point(1, 0) });
            obj.Segments.Add(new LinePathSegment { EndPoint = new Point(1, 1) });
            obj.Segments.Add(new LinePathSegment { EndPoint = new Point(0, 1) });
            obj.Segments.Add(new LinePathSegment { EndPoint = obj.StartPoint });
            obj.IsClosed = true;
            return obj;
        }

        public override IList<Point> Handles()
        {
            return DoGetHandles().ToList();
        }

        private IEnumerable<Point> DoGetHandles()
        {
            yield return StartPoint;
            if (Segments.Count <= 0)
                yield break;
            IEnumerable<DrawingPathSegment> segments = IsClosed ? Segments.Take(Segments.Count - 1) : Segments;
            foreach (var segment in segments)
            {
                if (segment is LinePathSegment)
                    yield return segment.EndPoint;
                else if (segment is BezierPathSegment)
                {
                    BezierPathSegment bezierSeg = (BezierPathSegment)segment;
                    yield return bezierSeg.Control1;
                    yield return bezierSeg.Control2;
                    yield return bezierSeg.EndPoint;
                }
            }
        }

        public override void MoveHandle(int handleIndex, Vector offset)
        {
            if (handleIndex == 0)
            {
                StartPoint += offset;
                if (IsClosed && Segments.Count > 0)
                    Segments[Segments.Count - 1].EndPoint = StartPoint;
                return;
            }
            int counter = 1;
            foreach (var segment in Segments)
            {
                if (segment is LinePathSegment)
                {
                    if (handleIndex < counter + 1)
                    {
                        segment.EndPoint += offset;
                        return;
                    }
                    counter++;
                }
                else if (segment is BezierPathSegment)
                {
                    BezierPathSegment bezierSeg = (BezierPathSegment) segment;
                    if (handleIndex < counter + 3)
                    {
                        switch (handleIndex - counter)
                        {
                            case 0:
                                bezierSeg.Control1 += offset;
                                return;
                            case 1:
                                bezierSeg.Control2 += offset;
                                return;
                            case 2:
                                bezierSeg.EndPoint += offset;
                                return;
                        }
                    }
                    counter += 3;
                }
            }
        }

        private Geometry ToGeometry()
        {
            var figure = new PathFigure();
            figure.StartPoint = StartPoint;
            foreach (DrawingPathSegment segment in Segments)
            {
                if (segment is LinePathSegment)
                {
                    figure.Segments.Add(new LineSegment(segment.EndPoint, false));
                }
                else if (segment is BezierPathSegment)
                {
                    BezierPathSegment bezierSeg = (BezierPathSegment)segment;
                    figure.Segments.Add(new BezierSegment(bezierSeg.Control1, bezierSeg.Control2, bezierSeg.EndPoint, false));
                }
            }
            figure.IsClosed = true;
            return new PathGeometry() { Figures = { figure } };
        }

        protected override bool HitTestObjectSpace(Point point)
        {
            return ToGeometry().FillContains(point, 0, ToleranceType.Absolute);
        }

        public override Rect DrawingSpaceBounds(int frame)
        {
            var geometry = ToGeometry();
            geometry.Transform = new MatrixTransform(GetKeyFrame(frame).GetMatrix());
            return geometry.Bounds;
        }
    }

    public abstract class DrawingPathSegment
    {
        public Point EndPoint { get; set; }
        public abstract DrawingPathSegment Copy();
    }

    public class LinePathSegment : DrawingPathSegment
    {
        public override DrawingPathSegment Copy()
        {
            return new LinePathSegment { EndPoint = EndPoint };
        }
    }

    public class BezierPathSegment : DrawingPathSegment
    {
        public Point Control1 { get; set; }
        public Point Control2 { get; set; }

        public override DrawingPathSegment Copy()
        {
            return new BezierPathSegment { EndPoint = EndPoint, Control1 = Control1, Control2 = Control2 };
        }
    }
}
