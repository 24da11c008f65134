/*
 * Filters a relation with a predicate. The same predicate is applied to enumerated rows and to the
 * added and removed rows of each change.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace Relational2.Implementation
{
	class WhereView : Relation
	{
		Relation subject;
		/// <summary>
		/// Taking dynamic means member lookups inside the predicate are bound at run time.
		/// </summary>
		Func<dynamic, bool> predicate;

		public WhereView(Relation subject, Func<dynamic, bool> predicate)
		{
			this.subject = subject;
			this.predicate = predicate;
		}

		public IDisposable Subscribe(RelationChangeListener listener)
		{
			return subject.Subscribe(change =>
			{
				// Where is lazy, so the predicate runs during Any() and again whenever the
				// listener enumerates.
				var whereChange = new RelationChange(change.ItemsAdded.Where(x => predicate(x)), change.ItemsRemoved.Where(x => predicate(x)));
				// A change with no matching rows is not forwarded.
				if (whereChange.ItemsAdded.Any() || whereChange.ItemsRemoved.Any())
				{
					listener.OnChange(whereChange);
				}
			});
		}

		public IEnumerable<Column> Columns
		{
			get { return subject.Columns; }
		}

		public IEnumerable<RTuple> Tuples
		{
			get
			{
				foreach (var tuple in subject.Tuples)
				{
					if (predicate(tuple))
					{
						yield return tuple;
					}
				}
			}
		}
	}
}
