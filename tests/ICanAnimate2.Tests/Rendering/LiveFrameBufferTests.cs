using System.Drawing;
using ICanAnimate2.CaptureNew;
using Xunit;

namespace ICanAnimate2.Tests.Rendering
{
    public class LiveFrameBufferTests
    {
        [Fact]
        public void ASampleInUseIsNeitherReplacedNorDisposed()
        {
            var buffer = new LiveFrameBuffer();
            var first = new Bitmap(4, 3);
            Assert.True(buffer.ReplaceIfNotInUse(() => first));

            bool replacedWhileInUse = true, asked = false;
            buffer.WithLatest(sample =>
            {
                replacedWhileInUse = buffer.ReplaceIfNotInUse(() => { asked = true; return new Bitmap(1, 1); });
                Assert.Same(first, sample);
                Assert.Equal(4, sample.Width);
            });
            Assert.False(replacedWhileInUse);
            Assert.False(asked);

            using (var clone = buffer.CloneLatest())
            {
                Assert.True(buffer.ReplaceIfNotInUse(() => new Bitmap(2, 2)));
                // The clone outlives the sample it was taken from, which the replace disposed.
                Assert.Equal(4, clone.Width);
                Assert.Throws<System.ArgumentException>(() => first.Width);
            }
        }

        [Fact]
        public void AReaderThatThrowsStillLetsTheSampleBeReplaced()
        {
            var buffer = new LiveFrameBuffer();
            Assert.Throws<System.InvalidOperationException>(() =>
                buffer.WithLatest(sample => { throw new System.InvalidOperationException("render failed"); }));
            Assert.True(buffer.ReplaceIfNotInUse(() => new Bitmap(2, 2)));
        }
    }
}
