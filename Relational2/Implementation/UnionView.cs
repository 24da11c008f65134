/*
 * Merges two relations. Reads return the distinct rows of both, and one subscription forwards
 * each side's changes to rows the other side does not hold.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace Relational2.Implementation
{
	public class UnionView : Relation
	{
		Relation left;
		Relation right;

		public UnionView(Relation left, Relation right)
		{
			this.left = left;
			this.right = right;
		}

		public IDisposable Subscribe(RelationChangeListener listener)
		{
			// A row the other side holds stays in the union, so its addition or removal on one side
			// is not forwarded; the left side's first change comes before the right's rows are sent.
			IDisposable rightDispose = null;
			var leftDispose = left.Subscribe(change => listener.OnChange(rightDispose == null ? change : new RelationChange(change.ItemsAdded.Except(right.Tuples), change.ItemsRemoved.Except(right.Tuples))));
			rightDispose = right.Subscribe(change => listener.OnChange(new RelationChange(change.ItemsAdded.Except(left.Tuples), change.ItemsRemoved.Except(left.Tuples))));

			// Disposing the returned handle ends both subscriptions, left first.
			return new AnonymousDisposable(() =>
			{
				leftDispose.Dispose();
				rightDispose.Dispose();
			});
		}

		public IEnumerable<RTuple> Tuples
		{
			// Union drops duplicate rows by RTuple equality and yields left rows first.
			get { return left.Tuples.Union(right.Tuples); }
		}

		public IEnumerable<Column> Columns
		{
			// Columns come from the left side alone.
			get { return left.Columns; }
		}
	}
}
