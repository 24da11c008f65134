using System.Collections.Generic;
using System.Xml.Linq;
using ICanAnimate2.Logging;
using ICanAnimate2.Model;
using Xunit;

namespace ICanAnimate2.Tests.Core
{
    public class ModelCoreTests
    {
        [Fact]
        public void CommandBufferUndoesAndRedoesABlockAsOneStep()
        {
            var buffer = new CommandBuffer();
            var log = new List<string>();
            buffer.Apply(() => log.Add("a"), () => log.Add("undo a"));
            buffer.BeginBlock();
            buffer.Apply(() => log.Add("b"), () => log.Add("undo b"));
            buffer.Apply(() => log.Add("c"), () => log.Add("undo c"));
            buffer.EndBlock();

            buffer.Undo();
            buffer.Redo();
            buffer.Undo();

            Assert.Equal(new[] { "a", "b", "c", "undo c", "undo b", "b", "c", "undo c", "undo b" }, log);
            Assert.True(buffer.CanUndo);
            Assert.True(buffer.CanRedo);
        }

        [Fact]
        public void ForceBlockBreakStopsAppendingUnderTheSameTag()
        {
            var buffer = new CommandBuffer();
            var n = 0;
            buffer.ApplyAppended(() => n++, () => n--, "nudge");
            buffer.ApplyAppended(() => n++, () => n--, "nudge");
            buffer.ForceBlockBreak();
            buffer.ApplyAppended(() => n++, () => n--, "nudge");

            buffer.Undo();
            Assert.Equal(2, n);
            buffer.Undo();
            Assert.Equal(0, n);
            Assert.False(buffer.CanUndo);
        }

        [Fact]
        public void LRUCacheEvictsTheLeastRecentlyUsedBySize()
        {
            var fills = new List<int>();
            var cache = new LRUCache<int, int>(10, k => { fills.Add(k); return k; }, (k, v) => 4);

            cache.Get(1);
            cache.Get(2);
            cache.Get(1);
            cache.Get(3);
            cache.Get(1);
            cache.Get(2);

            Assert.Equal(new[] { 1, 2, 3, 2 }, fills);
        }

        [Fact]
        public void LRUCacheFlushFreesItsCapacity()
        {
            var fills = new List<int>();
            var cache = new LRUCache<int, int>(10, k => { fills.Add(k); return k; }, (k, v) => 4);
            cache.Get(1);
            cache.Get(2);

            cache.Flush();
            cache.Get(3);
            cache.Get(4);
            cache.Get(3);

            Assert.Equal(new[] { 1, 2, 3, 4 }, fills);
        }

        [Fact]
        public void MemoryLoggerKeepsMarkupInAMessageAsText()
        {
            var logger = new MemoryLogger();
            logger.LogError("frame <3> & \"clip\"");

            var item = XDocument.Parse(logger.AsXml()).Root.Element("item");

            Assert.Equal("frame <3> & \"clip\"", item.Value.Trim());
        }
    }
}
