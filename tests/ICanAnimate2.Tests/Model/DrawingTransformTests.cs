using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Model
{
    public class DrawingTransformTests
    {
        /// <summary>Builds the matrix as DrawingKeyFrame.GetMatrix does, from the identity.</summary>
        static Matrix Build(Vector scale, double skew, double rotation, Vector translation)
        {
            var m = Matrix.Identity;
            m.Scale(scale.X, scale.Y);
            double k = skew * Math.PI / 180.0;
            m.Append(new Matrix(1.0, 0.0, Math.Sin(k), Math.Cos(k), 0.0, 0.0));
            m.Rotate(rotation);
            m.Translate(translation.X, translation.Y);
            return m;
        }

        static void AssertParts(AffineTransform t, Vector scale, double skew, double rotation, Vector translation)
        {
            Assert.Equal(translation.X, t.Translation.X, 9);
            Assert.Equal(translation.Y, t.Translation.Y, 9);
            Assert.Equal(scale.X, t.Scale.X, 9);
            Assert.Equal(scale.Y, t.Scale.Y, 9);
            Assert.Equal(rotation, t.Rotation, 9);
            Assert.Equal(skew, t.Skew, 9);
        }

        [Fact]
        public void DecomposeGivesBackTranslationScaleAndRotation()
        {
            var matrix = Build(new Vector(2, 3), 0, 30, new Vector(5, -4));
            AssertParts(AffineDecomposition.Decompose(matrix), new Vector(2, 3), 0, 30, new Vector(5, -4));
        }

        [Fact]
        public void AMirroredSkewedMatrixGetsANegativeYScale()
        {
            var matrix = Build(new Vector(0.5, -1.5), 20, -120, new Vector(-1, 2));
            AssertParts(AffineDecomposition.Decompose(matrix), new Vector(0.5, -1.5), 20, -120, new Vector(-1, 2));
        }

        [Fact]
        public void ImportedFramesSortInNumberOrder()
        {
            // As AppCommands.ImportFrames sorts the chosen files.
            var names = new[] { "frame10.png", "frame2.png", "Frame1.png" };
            Array.Sort(names, new NaturalStringComparer(CultureInfo.CurrentUICulture));
            Assert.Equal(new[] { "Frame1.png", "frame2.png", "frame10.png" }, names);
        }
    }
}
