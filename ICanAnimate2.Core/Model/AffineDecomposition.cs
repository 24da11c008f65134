using System;
using System.Windows;
using System.Windows.Media;

namespace ICanAnimate2.Model
{
    /// <summary>
    /// The parts of a drawing transform as DrawingKeyFrame keeps them; angles are in degrees.
    /// </summary>
    public struct AffineTransform
    {
        public Vector Translation { get; set; }
        public double Rotation { get; set; }
        public Vector Scale { get; set; }
        public double Skew { get; set; }
    }

    public static class AffineDecomposition
    {
        /// <summary>
        /// Inverts DrawingKeyFrame.GetMatrix, which builds scale, then skew, then rotation, then
        /// translation. A mirrored matrix (negative determinant) gets a negative Y scale, so the
        /// skew stays between -90 and 90 degrees.
        /// </summary>
        public static AffineTransform Decompose(Matrix matrix)
        {
            double rotation = Math.Atan2(matrix.M12, matrix.M11);
            double scaleX = Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
            double scaleY = Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
            double sign = matrix.Determinant < 0 ? -1 : 1;
            // The second row is scaleY * (sin(skew - rotation), cos(skew - rotation)).
            double skew = rotation + Math.Atan2(sign * matrix.M21, sign * matrix.M22);
            skew = Math.IEEERemainder(skew, 2 * Math.PI);
            return new AffineTransform
            {
                Translation = new Vector(matrix.OffsetX, matrix.OffsetY),
                Rotation = rotation * 180.0 / Math.PI,
                Scale = new Vector(scaleX, sign * scaleY),
                Skew = skew * 180.0 / Math.PI
            };
        }
    }
}
