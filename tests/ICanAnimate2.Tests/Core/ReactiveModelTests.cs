using System;
using System.Collections.Generic;
using System.Threading;
using ICanAnimate2.ReactiveModel;
using Xunit;

namespace ICanAnimate2.Tests.Core
{
    public class ReactiveModelTests
    {
        [Fact]
        public void ValueReplaysCurrentThenNotifiesOnlyOnRealChanges()
        {
            var value = new Value<int>(1);
            var seen = new List<int>();
            var selected = new List<string>();
            var lifetime = new CancellationTokenSource();
            value.LatestValue(lifetime.Token, seen.Add);
            var text = value.Select(x => "n" + x);
            text.Listen(lifetime.Token, () => selected.Add(text.Current));

            value.Current = 1;
            value.Current = 2;
            value.Current += 1;
            lifetime.Cancel();
            value.Current = 4;

            Assert.Equal(new[] { 1, 2, 3 }, seen);
            Assert.Equal(new[] { "n1", "n2", "n3" }, selected);
            Assert.Equal("n4", text.Current);
        }

        [Fact]
        public void SetDeltaKeepsItsOwnCopyWhenObservableSetClears()
        {
            var set = new ObservableSet<string>();
            set.ChangesIn.OnNext(new SetDelta(new[] { "a", "b" }, null));
            SetDelta last = null;
            set.ChangesOut.Subscribe(d => last = d);

            set.Clear();

            Assert.Equal(0, set.Count);
            Assert.Equal(new object[] { "a", "b" }, last.RemovedItems);
            Assert.Empty(last.AddedItems);
        }

        [Fact]
        public void SetDeltaUnionAndWhereKeepBothSides()
        {
            var delta = SetDelta.Union(SetDelta.SingleAdded(1), new SetDelta(new[] { 2 }, new[] { 3, 4 }));

            var odd = delta.Where(x => (int)x % 2 == 1);

            Assert.Equal(new object[] { 1 }, odd.AddedItems);
            Assert.Equal(new object[] { 3 }, odd.RemovedItems);
            Assert.Equal(new object[] { 1, 2 }, delta.AddedItems);
        }

        [Fact]
        public void ReactiveListChangesGivesCurrentItemsThenLaterChanges()
        {
            var list = new ReactiveList<string> { "a", "b" };
            var log = new List<string>();
            list.Changes().Subscribe(c =>
            {
                if (c is ItemAdded<string> a) log.Add("+" + a.Item + a.Index);
                if (c is ItemRemoved<string> r) log.Add("-" + r.Item + r.Index);
            });
            var future = 0;
            list.FutureChanges().Subscribe(c => future++);

            list.Insert(1, "c");
            list.Remove("a");
            list.Clear();

            Assert.Equal(new[] { "+a0", "+b1", "+c1", "-a0", "-b1", "-c0" }, log);
            Assert.Equal(4, future);
        }
    }
}
