using System.Drawing;
using System.Drawing.Imaging;
using Drawing2D.GDIRenderer.PixelProcessing;
using Xunit;

namespace ICanAnimate2.Tests.Drawing2D
{
    public class ChromaKeyingTests
    {
        /// <summary>
        /// Pure green keyed on pure green once came out opaque: the dot product of the two unit
        /// chroma vectors rounded past 1 and Acos gave NaN.
        /// </summary>
        [Fact]
        public void KeyHueBecomesTransparentAndOtherHuesStayOpaque()
        {
            var source = new Bitmap(3, 1, PixelFormat.Format32bppArgb);
            source.SetPixel(0, 0, Color.FromArgb(0, 255, 0));
            source.SetPixel(1, 0, Color.FromArgb(40, 200, 50));
            source.SetPixel(2, 0, Color.FromArgb(220, 30, 30));
            var key = new ColorBgra { G = 255, A = 255 };

            var fast = new Bitmap(3, 1, PixelFormat.Format32bppArgb);
            var slow = new Bitmap(3, 1, PixelFormat.Format32bppArgb);
            ChromaKeying.ChromaKey(source, fast, 0.1f, 0.1f, key);
            ChromaKeying.ChromaKeySlow(source, slow, 0.1f, 0.1f, key);

            foreach (var result in new[] { fast, slow })
            {
                Assert.Equal(0, result.GetPixel(0, 0).A);
                Assert.Equal(0, result.GetPixel(1, 0).A);
                Assert.Equal(Color.FromArgb(255, 220, 30, 30), result.GetPixel(2, 0));
            }
        }
    }
}
