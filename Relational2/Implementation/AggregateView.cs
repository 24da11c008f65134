/*
 * Folds every tuple of a source relation into one value and exposes it as a single one-column
 * tuple. The value is computed in the constructor and recomputed from the full source on each
 * source change and each read of Tuples. Subscribers then get the new tuple as added and the
 * previous one as removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2.Implementation
{
    public class AggregateView<TAccumulate> : Relation
    {
        private Relation source;
        private TAccumulate seed;
        private Func<TAccumulate, object, TAccumulate> accumulate;
        private string columnName;

        private RTuple value;

        public AggregateView(Relation source, string columnName, TAccumulate seed, Func<TAccumulate, object, TAccumulate> accumulate)
        {
            this.source = source;
            this.columnName = columnName;
            this.seed = seed;
            this.accumulate = accumulate;
            Recalculate();
        }

        private void Recalculate()
        {
            // Each whole RTuple is passed as the object argument to accumulate, and an empty
            // source yields seed.
            value = RTuple.MakeSingle(columnName, source.Tuples.Aggregate(seed, (acc, x) => accumulate(acc, x)));
        }

        public IDisposable Subscribe(RelationChangeListener listener)
        {
            // Each subscriber keeps the value it was last sent, so it is told to remove exactly that
            // one; its first change, from the source's snapshot, only adds.
            RTuple valueBeforeUpdate = null;
            return source.Subscribe(change =>
                {
                    Recalculate();
                    // The pair is sent on every source change, even when the recomputed value
                    // matches the old one.
                    var convertedChange = new RelationChange(Enumerable.Repeat(value, 1), valueBeforeUpdate == null ? Enumerable.Empty<RTuple>() : Enumerable.Repeat(valueBeforeUpdate, 1));
                    valueBeforeUpdate = value;
                    listener.OnChange(convertedChange);
                });
        }

        public IEnumerable<RTuple> Tuples
        {
            get 
            {
                Recalculate();
                yield return value;
            }
        }

        public IEnumerable<Column> Columns
        {
            get 
            {
                yield return new Column(typeof(TAccumulate), columnName);
            }
        }
    }
}
