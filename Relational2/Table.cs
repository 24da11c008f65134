/*
 * TableDesc collects column names and types through chained AddColumn calls, and Table turns that
 * list into a name-keyed schema for an in-memory set of rows. Inserts are checked against the
 * schema, while updates and deletes pick rows with a predicate, and each of these is pushed to
 * subscribed listeners as a RelationChange. A new subscriber first gets all current rows as an
 * added change, so it can build its state from that and then follow later changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Relational2.Implementation;

namespace Relational2
{
    /// <summary>
    /// Describe the columns that a Table has.
    /// </summary>
    public class TableDesc
    {
        private List<Column> columns = new List<Column>();

        /// <summary>
        /// Get the columns that the TableDesc describes.
        /// </summary>
        public IEnumerable<Column> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Construct an empty table description.
        /// </summary>
        public TableDesc()
        {

        }

        /// <summary>
        /// Add a column to the table description.
        /// </summary>
        /// <typeparam name="T">Type of the column.</typeparam>
        /// <param name="name">Name of the column.</param>
        /// <returns>this</returns>
        public TableDesc AddColumn<T>(string name)
        {
            // Returning this allows chaining, e.g. new
            // TableDesc().AddColumn<int>("Id").AddColumn<string>("Name"). Repeated names are
            // accepted here but make the Table constructor throw.
            columns.Add(new Column(typeof(T), name));

            return this;
        }

        /// <summary>
        /// Add a column to the table description.
        /// </summary>
        /// <param name="name">Name of the column.</param>
        /// <param name="type">Type of the column.</param>
        /// <returns>this</returns>
        public TableDesc AddColumn(string name, Type type)
        {
            columns.Add(new Column(type, name));

            return this;
        }
    }

    /// <summary>
    /// A materialized table in memory.
    /// </summary>
    public class Table : Relation
    {
        private readonly Dictionary<string, Column> columns;
        /// <summary>
        /// Construct a Table with the same structure as this one.
        /// </summary>
        /// <returns>An empty table with the same structure as this one.</returns>
        public Table ConstructCompatible()
        {
            // Copies only names and types, so the new table starts with no rows and no listeners.
            TableDesc desc = new TableDesc();
            Columns.ToList().ForEach(column => desc.AddColumn(column.Name, column.Type));
            return new Table(desc);
        }

        /// <summary>
        /// The HashSet relies on RTuple value equality, so inserting a row equal to one already
        /// stored keeps a single copy.
        /// </summary>
        private readonly HashSet<RTuple> tuples = new HashSet<RTuple>();
        private readonly List<RelationChangeListener> listeners = new List<RelationChangeListener>();

        /// <summary>
        /// Construct a table.
        /// </summary>
        /// <param name="desc">Description of the columns of the table.</param>
        public Table(TableDesc desc)
        {
            // ToDictionary throws ArgumentException if two columns share a name.
            columns = desc.Columns.ToDictionary(x => x.Name, x => x);
        }

        /// <summary>
        /// Construct a table with a single tuple.
        /// </summary>
        /// <param name="tuple">Value to construct table with. Constant will have columns of the same name and type as this value.</param>
        /// <returns>A table with a single tuple.</returns>
        public static Table Constant(object tuple)
        {
            // An existing RTuple is used as given, and any other object is read through its public
            // properties and fields.
            RTuple asTuple = tuple is RTuple ? (RTuple)tuple : new RTuple(tuple);
            TableDesc desc = new TableDesc();
            foreach(var val in asTuple.Values)
            {
                // Each column takes the value's runtime type, so a value declared as object but
                // holding 5 gives an Int32 column. A null value gives an object column.
                desc.AddColumn(val.Key, val.Value != null ? val.Value.GetType() : typeof(object));
            }
            Table result = new Table(desc);
            result.Insert(tuple);
            return result;
        }

        /// <summary>
        /// Check if a given tuple is a valid insert into the table.
        /// 
        /// Tuples must have exactly the same columns as the table does, and the same types.
        /// </summary>
        /// <param name="tupleValues">Values of the tuple.</param>
        /// <returns>True if the tuple can be inserted.</returns>
        private bool CanInsert(IEnumerable<KeyValuePair<string, object>> tupleValues)
        {
            // The count check makes the match exact: with columns Id and Name, both { Id=1 } and {
            // Id=1, Name=x, Extra=2 } are rejected.
            if (tupleValues.Count() != columns.Count())
            {
                return false;
            }
            foreach (var val in tupleValues)
            {
                if (!columns.ContainsKey(val.Key))
                {
                    return false;
                }

                // IsAssignableFrom admits derived types, so an object column takes any value while
                // an Int32 column rejects a long. A null fits any column but a value-type one.
                if (val.Value == null ? columns[val.Key].Type.IsValueType : !(columns[val.Key].Type.IsAssignableFrom(val.Value.GetType())))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Insert data into the table.
        /// </summary>
        /// <param name="tuple">Tuple to insert into the table.</param>
        public void Insert(object tuple)
        {
            RTuple asTuple = tuple is RTuple ? (RTuple)tuple : new RTuple(tuple);
            // A row that fails the check, or equals one already stored, is dropped without an
            // exception or a notification.
            if (CanInsert(asTuple.Values) && !tuples.Contains(asTuple))
            {
                tuples.Add(asTuple);
                NotifyListeners(RelationChange.AddedChange(asTuple));
            }
        }

        /// <summary>
        /// Update existing tuples with a matching condition using a set of assignments.
        /// </summary>
        /// <param name="condition">A condition to check whether or not to update values.</param>
        /// <param name="assignments">Values to assign as Row Pairs.</param>
        public void Update(Func<dynamic, bool> condition, object assignments)
        {
            // Viewing the set as IEnumerable<object> lets the dynamic predicate serve as a
            // Func<object, bool>. ToList takes the matches before the set is changed, since a
            // HashSet cannot be modified while it is enumerated.
            List<RTuple> removedItems = ((IEnumerable<object>)tuples).Where(condition).Cast<RTuple>().ToList();
            List<RTuple> newItems = removedItems.Select(x => new RTuple(x, assignments)).ToList();

            // All matches are removed before any replacement is added, and each new row holds the
            // assignments merged over its old values.
            removedItems.ForEach(x => tuples.Remove(x));
            newItems.ForEach(x => tuples.Add(x));

            // Listeners receive one change holding every replacement. It is sent even when nothing
            // matched, with both lists empty.
            NotifyListeners(new RelationChange(newItems, removedItems));
        }

        /// <summary>
        /// Remove tuples that match a condition.
        /// </summary>
        /// <param name="condition">Function which returns true when the value should be deleted.</param>
        public void Delete(Func<dynamic, bool> condition)
        {
            // Uses the same snapshot-then-remove order as Update, and the removal change is sent
            // even when it is empty.
            List<RTuple> removedItems = ((IEnumerable<object>)tuples).Where(condition).Cast<RTuple>().ToList();
            removedItems.ForEach(x => tuples.Remove(x));
            NotifyListeners(RelationChange.RemovedChange(removedItems.ToArray()));
        }

        /// <summary>
        /// Get the columns in this table.
        /// </summary>
        public IEnumerable<Column> Columns
        {
            get { return columns.Values; }
        }

        /// <summary>
        /// Get the tuples in this table.
        /// </summary>
        public IEnumerable<RTuple> Tuples
        {
            get { return tuples; }
        }

        /// <summary>
        /// Notify subscribers of a change in this Relation.
        /// </summary>
        /// <param name="change">The change to notify listeners of.</param>
        private void NotifyListeners(RelationChange change)
        {
            // Iterating a copy lets a listener dispose its subscription inside OnChange without
            // breaking the loop.
            foreach (var listener in listeners.ToList())
            {
                listener.OnChange(change);
            }
        }

        /// <summary>
        /// Add a new listener to this relation for when it updates. Fires immediately with a change that initializes all subscribers.
        /// </summary>
        /// <param name="listener">Listener to attach that receives updates.</param>
        /// <returns>A disposable that will unhook the subscribed relation when disposed.</returns>
        public IDisposable Subscribe(RelationChangeListener listener)
        {
            listeners.Add(listener);
            // Only the new listener gets all current rows as one added change, and other listeners
            // are not notified.
            listener.OnChange(new RelationChange(Tuples, Enumerable.Empty<RTuple>()));

            // Disposing removes the listener from the list, so it gets no later changes.
            return new AnonymousDisposable(() => listeners.Remove(listener));
        }
    }
}
