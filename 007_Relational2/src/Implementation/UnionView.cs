/*
 * Merges two relations. Reads return the distinct rows of both, and one subscription forwards
 * every change from either side unchanged.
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
			var leftDispose = left.Subscribe(change => listener.OnChange(change));
			var rightDispose = right.Subscribe(change => listener.OnChange(change));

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
