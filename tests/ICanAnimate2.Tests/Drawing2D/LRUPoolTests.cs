using System;
using System.Drawing;
using System.Drawing.Imaging;
using Drawing2D;
using Xunit;

namespace ICanAnimate2.Tests.Drawing2D
{
    public class LRUPoolTests
    {
        /// <summary>The pool as StoredRenderer makes it, with room for two 10×10 bitmaps.</summary>
        [Fact]
        public void LendsFreedObjectsBySizeAndDropsTheLeastRecentlyUsedPastCapacity()
        {
            var pool = new LRUPool<BufferSizeKey, Bitmap>(800,
                key => new Bitmap(key.Width, key.Height, PixelFormat.Format32bppArgb),
                key => key.Width * key.Height * 4);

            var first = pool.Alloc(new BufferSizeKey(10, 10));
            var second = pool.Alloc(new BufferSizeKey(10, 10));
            Assert.NotSame(first, second);
            pool.Free(first);
            pool.Free(second);
            Assert.Same(second, pool.Alloc(new BufferSizeKey(10, 10)));
            Assert.Same(first, pool.Alloc(new BufferSizeKey(10, 10)));
            pool.Free(second);
            pool.Free(first);

            // A 5×5 bitmap needs 100 more: the least recently freed one (second) makes room.
            var small = pool.Alloc(new BufferSizeKey(5, 5));
            Assert.Equal(new Size(5, 5), small.Size);
            Assert.Throws<ArgumentException>(() => second.Width);
            Assert.Same(first, pool.Alloc(new BufferSizeKey(10, 10)));
        }
    }
}
