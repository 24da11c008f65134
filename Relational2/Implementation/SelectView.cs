/*
 * Projects a source relation onto the named columns. One row-mapping function serves both
 * enumerated rows and the rows carried by each forwarded change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Relational2;
namespace Relational2.Implementation
{
	public class SelectView : Relation
	{
		Relation source;
		IEnumerable<string> columnNames;
		List<Column> columns;
		Func<RTuple, RTuple> mapping;

		public SelectView(Relation source, params string[] columnNames)
		{
			this.source = source;
			this.columnNames = columnNames;

			// Columns keep the source's order, not the order of the names. Unknown names are
			// dropped, and repeated names add nothing.
			columns = source.Columns.Where(x => columnNames.Contains(x.Name)).ToList();
			mapping = tuple => new RTuple(tuple.Values.Where(x => columnNames.Contains(x.Key)));
		}

		public IDisposable Subscribe(RelationChangeListener listener)
		{
			return source.Subscribe(change =>
			{
				// Select is lazy, so mapping runs during the Any checks and again each time the
				// listener enumerates.
				var projectedChange = new RelationChange(change.ItemsAdded.Select(mapping), change.ItemsRemoved.Select(mapping));
				if (projectedChange.ItemsAdded.Any() || projectedChange.ItemsRemoved.Any())
				{
					listener.OnChange(projectedChange);
				}
			});
		}

		public IEnumerable<Column> Columns { get { return columns; } }

		public IEnumerable<RTuple> Tuples
		{
			get
			{
				// The source is read at enumeration time, so each pass reflects its current rows.
				foreach (var tuple in source.Tuples)
				{
					yield return mapping(tuple);
				}
			}
		}
	}
}
