/*
 * Extends each source tuple with one computed column whose value comes from a caller-supplied
 * function. Tuples and change notifications both pass lazily through Map, so calc runs again every
 * time a result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2.Implementation
{
    public class CalculateView<T> : Relation
    {
        private readonly Relation source;
        private readonly Func<object, T> calc;
        private readonly Column newColumn;
        public CalculateView(Relation source, string newColumnName, Func<object, T> calc)
        {
            this.source = source;
            this.calc = calc;
            newColumn = new Column(typeof(T), newColumnName);
        }

        public IEnumerable<RTuple> Tuples
        {
            get { return Map(source.Tuples); }
        }

        public IDisposable Subscribe(RelationChangeListener listener)
        {
            return source.Subscribe(change =>
                listener.OnChange(new RelationChange(Map(change.ItemsAdded), Map(change.ItemsRemoved))));
        }

        public IEnumerable<Column> Columns
        {
            get
            {
                // Source columns keep their order and the computed column is always last, matching
                // the value order Map produces.
                foreach (var col in source.Columns) yield return col;
                yield return newColumn;
            }
        }

        private IEnumerable<RTuple> Map(IEnumerable<RTuple> tuples)
        {
            foreach (RTuple tuple in tuples)
            {
                var list = tuple.Values.ToList();
                // calc receives the whole tuple, so with calc returning 2 and name "X", a tuple
                // (A=1) becomes (A=1, X=2).
                list.Add(new KeyValuePair<string, object>(newColumn.Name, calc(tuple)));
                yield return new RTuple(list);
            }
        }
    }
}
