/*
 * Sets out the contract each view meets: columns, rows, and change subscriptions ended by
 * disposing the returned handle.
 */
using System;
using System.Collections.Generic;
using Relational2;
namespace Relational2
{
	public interface Relation
	{
		IEnumerable<Column> Columns { get; }
		IEnumerable<RTuple> Tuples { get; }
		IDisposable Subscribe(RelationChangeListener listener);
	}

	public interface RelationChangeListener
	{
		void OnChange(RelationChange change);
	}
}
