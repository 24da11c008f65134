using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace ICanAnimate2.Model
{
    [Serializable]
    public struct DrawingKeyFrame
    {
        public DrawingKeyFrame(Vector position, Vector scale, double rotation, double skew)
            : this()
        {
            Position = position;
            Scale = scale;
            Rotation = rotation;
            Skew = skew;
        }

        public DrawingKeyFrame(Matrix matrix)
            : this()
        {
            AffineTransform t = AffineDecomposition.Decompose(matrix);
            Position = t.Translation;
            Rotation = t.Rotation;
            Scale = t.Scale;
            Skew = t.Skew;
        }

        public Vector Position { get; set; }
        public double Rotation { get; set; }
        public double Skew { get; set; }
        public Vector Scale { get; set; }

        private static Matrix BuildSkewMatrix(double shearX)
        {
            shearX *= Math.PI / 180.0;
            return new Matrix(1.0, 0.0, Math.Sin(shearX), Math.Cos(shearX), 0.0, 0.0);
        }

        public Matrix GetMatrix()
        {
            var drawingMatrix = new Matrix();
            drawingMatrix.Scale(Scale.X, Scale.Y);
            drawingMatrix.Append(BuildSkewMatrix(Skew));
            drawingMatrix.Rotate(Rotation);
            drawingMatrix.Translate(Position.X, Position.Y);
            return drawingMatrix;
        }

        public static DrawingKeyFrame Identity
        {
            get { return new DrawingKeyFrame(new Vector(), new Vector(1, 1), 0, 0); }
        }

        public static DrawingKeyFrame Interpolate(DrawingKeyFrame frame1, DrawingKeyFrame frame2, double t)
        {
            return new DrawingKeyFrame(
                Interp(frame1.Position, frame2.Position, t),
                Interp(frame1.Scale, frame2.Scale, t),
                Interp(frame1.Rotation, frame2.Rotation, t),
                Interp(frame1.Skew, frame2.Skew, t));
        }

        private static double Interp(double start, double end, double t)
        {
            return start + (end - start) * t;
        }

        private static Vector Interp(Vector start, Vector end, double t)
        {
            return start + (end - start) * t;
        }
    }
}
