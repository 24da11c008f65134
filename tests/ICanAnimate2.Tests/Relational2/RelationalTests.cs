using System.Collections.Generic;
using System.Linq;
using Relational2;
using Xunit;

namespace ICanAnimate2.Tests.Relational2
{
    public class RelationalTests
    {
        static Table Clips()
        {
            var table = new Table(new TableDesc().AddColumn<int>("id").AddColumn<int>("length"));
            table.Insert(new { id = 1, length = 10 });
            table.Insert(new { id = 2, length = 20 });
            return table;
        }

        static string Show(IEnumerable<RTuple> tuples)
        {
            return string.Join(";", tuples.Select(t => t.ToString()).OrderBy(s => s));
        }

        /// <summary>Subscribes and records each change as "+added -removed".</summary>
        static List<string> Record(Relation relation)
        {
            var log = new List<string>();
            relation.Subscribe(c => log.Add("+" + Show(c.ItemsAdded) + " -" + Show(c.ItemsRemoved)));
            return log;
        }

        [Fact]
        public void TableSendsInsertUpdateDeleteAndReplaysRowsToNewSubscriber()
        {
            var table = Clips();
            var log = Record(table);
            table.Insert(new { id = 3, length = 30 });
            table.Insert(new { id = 3, length = 30 });
            table.Update(x => x.id == 1, new { length = 11 });
            table.Delete(x => x.id == 2);
            table.Insert(new { id = 4 });

            Assert.Equal(new[] {
                "+{ id=1, length=10 };{ id=2, length=20 } -",
                "+{ id=3, length=30 } -",
                "+{ id=1, length=11 } -{ id=1, length=10 }",
                "+ -{ id=2, length=20 }" }, log);
            Assert.Equal("{ id=1, length=11 };{ id=3, length=30 }", Show(table.Tuples));
        }

        [Fact]
        public void RowViewsGiveTheirRowsAndFollowTheTable()
        {
            var table = Clips();
            var where = table.Where(x => ((dynamic)x).length > 15);
            var select = table.Select("id");
            var rename = table.Rename("length", "duration");
            var calculate = table.Calculate("end", x => ((dynamic)x).id + ((dynamic)x).length);
            var union = table.Union(Table.Constant(new { id = 9, length = 90 }));

            Assert.Equal("{ id=2, length=20 }", Show(where.Tuples));
            Assert.Equal("{ id=1 };{ id=2 }", Show(select.Tuples));
            Assert.Equal("{ id=1, duration=10 };{ id=2, duration=20 }", Show(rename.Tuples));
            Assert.Equal("{ id=1, length=10, end=11 };{ id=2, length=20, end=22 }", Show(calculate.Tuples));
            Assert.Equal("{ id=1, length=10 };{ id=2, length=20 };{ id=9, length=90 }", Show(union.Tuples));

            var logs = new[] { where, select, rename, calculate, union }.Select(Record).ToList();
            table.Insert(new { id = 5, length = 50 });
            Assert.Equal(new[] {
                "+{ id=5, length=50 } -",
                "+{ id=5 } -",
                "+{ id=5, duration=50 } -",
                "+{ id=5, length=50, end=55 } -",
                "+{ id=5, length=50 } -" }, logs.Select(l => l.Last()));
        }

        [Fact]
        public void JoinSendsInitialRowsOnceAndFollowsBothSides()
        {
            var clips = Clips();
            var names = new Table(new TableDesc().AddColumn<int>("id").AddColumn<string>("name"));
            names.Insert(new { id = 1, name = "a" });
            var join = clips.Join(names);
            Assert.Equal("{ length=10, name=a, id=1 }", Show(join.Tuples));

            var log = Record(join);
            names.Insert(new { id = 2, name = "b" });
            clips.Delete(x => x.id == 1);
            Assert.Equal(new[] {
                "+{ length=10, name=a, id=1 } -",
                "+{ length=20, name=b, id=2 } -",
                "+ -{ length=10, name=a, id=1 }" }, log);
        }

        [Fact]
        public void AggregateTellsEverySubscriberItsOwnPreviousValue()
        {
            var table = Clips();
            var total = table.Aggregate("total", 0, (acc, x) => acc + (int)((dynamic)x).length);
            Assert.Equal(30, total.FirstCell());

            var first = Record(total);
            var second = Record(total);
            table.Insert(new { id = 3, length = 35 });
            Assert.Equal("+{ total=65 } -{ total=30 }", first.Last());
            Assert.Equal("+{ total=65 } -{ total=30 }", second.Last());
            Assert.Equal(new[] { "+{ total=30 } -" }, second.Take(1));
        }

        [Fact]
        public void AggregateReadWithoutSubscribersFollowsTheSource()
        {
            var table = Clips();
            var total = table.Aggregate("total", 0, (acc, x) => acc + (int)((dynamic)x).length);
            table.Insert(new { id = 3, length = 35 });
            Assert.Equal(65, total.FirstCell());
        }

        [Fact]
        public void UnionSendsOnlyChangesToRowsTheOtherSideLacks()
        {
            var left = Clips();
            var right = Clips();
            right.Delete(x => x.id == 1);
            var log = Record(left.Union(right));
            left.Delete(x => x.id == 2);
            right.Insert(new { id = 1, length = 10 });
            right.Insert(new { id = 3, length = 30 });
            Assert.Equal(new[] {
                "+{ id=1, length=10 };{ id=2, length=20 } -",
                "+ -",
                "+ -",
                "+ -",
                "+{ id=3, length=30 } -" }, log);
        }

        [Fact]
        public void RowsWithNullValuesAreStoredJoinedAndMadeConstant()
        {
            var names = new Table(new TableDesc().AddColumn<int>("id").AddColumn<string>("name"));
            names.Insert(new { id = 1, name = (string)null });
            Assert.Equal("{ id=1, name= }", Show(names.Tuples));

            var tags = new Table(new TableDesc().AddColumn<string>("name").AddColumn<int>("tag"));
            tags.Insert(new { name = "a", tag = 7 });
            Assert.Empty(names.Join(tags).Tuples);

            Assert.Equal("{ id=2, name= }", Show(Table.Constant(new { id = 2, name = (string)null }).Tuples));
        }

        [Fact]
        public void MemoizeToCopiesEachRowOnceAndFollows()
        {
            var table = Clips();
            var target = table.ConstructCompatible();
            var log = Record(target);
            using (table.MemoizeTo(target))
            {
                table.Update(x => x.id == 2, new { length = 21 });
                Assert.Equal("{ id=1, length=10 };{ id=2, length=21 }", Show(target.Tuples));
            }
            Assert.Equal(2, log.Count(l => l.StartsWith("+{ id=1") || l.StartsWith("+{ id=2, length=20")));
        }

        [Fact]
        public void TuplesCompareByAllValuesIncludingNulls()
        {
            var small = new RTuple(new { x = 1 });
            var large = new RTuple(new { x = 1, y = 2 });
            Assert.False(small.Equals(large));
            Assert.False(large.Equals(small));

            var withNull = new RTuple(new { x = 1, name = (string)null });
            Assert.True(withNull.Equals(new RTuple(new { x = 1, name = (string)null })));
            Assert.Equal(withNull.GetHashCode(), new RTuple(new { x = 1, name = (string)null }).GetHashCode());
            Assert.False(withNull.Equals(new RTuple(new { x = 1, name = "n" })));
        }

        [Fact]
        public void ReplaceChangeWithNoOldItemOnlyAdds()
        {
            var change = RelationChange.ReplaceChange(null, new RTuple(new { x = 1 }));
            Assert.Equal("{ x=1 }", Show(change.ItemsAdded));
            Assert.Empty(change.ItemsRemoved);
        }
    }
}
