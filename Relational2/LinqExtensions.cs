/*
 * Gives Relation a fluent, SQL-like query vocabulary. Each operator wraps its input in a view
 * object from the implementation namespace and returns it as a Relation, so calls chain, for
 * example table.Where(...).Select(...). Two helpers read a single cell from a result. Combine
 * chains join, calculate and select in one call. MemoizeTo hands a relation to MemoizeConstructor
 * together with a target Table.
 */
using System;
using System.Linq;

using Relational2.Implementation;

namespace Relational2
{
    /// <summary>
    /// SQL-like extensions to Relation.
    /// 
    /// All of these operations except Calculate and Aggregate should emit the same columns to be considered well formed.
    /// No enforcement of this is performed.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// Get the first value in a relation, or the default value.
        /// </summary>
        /// <typeparam name="T">Type of the value to retrieve.</typeparam>
        /// <param name="relation">Relation to search.</param>
        /// <returns>First value in the relation cast to the target type, or the default value is there is no first value.</returns>
        public static T FirstCellOrDefault<T>(this Relation relation)
        {
            // An empty relation, or one with no columns, yields default(T): null for reference
            // types and zero for numbers, so a missing cell can't be told from a stored zero.
            if (!relation.Tuples.Any() || !relation.Columns.Any())
            {
                return default(T);
            }

            // The result is the first column's value in the first tuple, in whatever order Tuples
            // and Columns enumerate. The cast unboxes, so T must match the stored type exactly: a
            // boxed Int32 read as long throws InvalidCastException.
            return (T)relation.Tuples.First().Get(relation.Columns.First().Name);
        }

        /// <summary>
        /// Get the first value from a relation.
        /// </summary>
        /// <param name="relation">Relation to search.</param>
        /// <returns>The first value of <c>relation</c>.</returns>
        public static object FirstCell(this Relation relation)
        {
            if (!relation.Tuples.Any() || !relation.Columns.Any())
            {
                return null;
            }

            // Same lookup without a cast. Null is returned both for an empty relation and for a
            // stored null.
            return relation.Tuples.First().Get(relation.Columns.First().Name);
        }

        /// <summary>
        /// Perform a join, calculate and reselect a new column.
        /// </summary>
        /// <typeparam name="T">Type of the columns from left/right involved in the calculation.</typeparam>
        /// <param name="left">Left side of the join.</param>
        /// <param name="right">Right side of the join.</param>
        /// <param name="columnName">Name of the column produced.</param>
        /// <param name="calc">Value calculator.</param>
        /// <returns>A relation with a <c>columnName</c> column.</returns>
        public static Relation Combine<T>(this Relation left, Relation right, string columnName, Func<object, T> calc)
        {
            // Joining first lets calc see fields of both sides, and Select then drops every other
            // column. With 2 left rows and 3 right rows the result has 6 tuples, each holding only
            // columnName.
            return left.Join(right).Calculate(columnName, calc).Select(columnName);
        }

        /// <summary>
        /// Filter the values in the relation down to those that match a predicate.
        /// </summary>
        /// <param name="relation">Relation to operate on.</param>
        /// <param name="predicate">Filter function. If it returns true, then the row is kept.</param>
        /// <returns>A relation with all non-matching tuples removed.</returns>
        public static Relation Where(this Relation relation, Func<dynamic, bool> predicate)
        {
            // The predicate is given each source row, and only rows for which it returns true pass
            // through.
            return new WhereView(relation, predicate);
        }

        /// <summary>
        /// Select a set of columns from the relation, discarding all others and their values.
        /// </summary>
        /// <param name="relation">Relation to manipulate.</param>
        /// <param name="columnNames">Column names to keep values for.</param>
        /// <returns>A relation which returns only values from the columns listed in <c>columnNames</c>.</returns>
        public static Relation Select(this Relation relation, params string[] columnNames)
        {
            // Because of params, callers can write Select("a", "b"). The source relation is passed
            // to the view rather than copied.
            return new SelectView(relation, columnNames);
        }

        /// <summary>
        /// Calculate a value based on a relation's tuples, and store it in the relation.
        /// </summary>
        /// <param name="relation">Relation to calculate values from.</param>
        /// <param name="newColumnName">Name of the column to store the new calculations in.</param>
        /// <param name="calc">Function to calculate the new value from the tuple.</param>
        /// <returns>A relation with a new column <c>newColumnName</c> with the value retrieved.</returns>
        public static Relation Calculate<T>(this Relation relation, string newColumnName, Func<dynamic, T> calc)
        {
            // T is the type of the new column's values, and calc is given each source row to
            // produce one.
            return new CalculateView<T>(relation, newColumnName, calc);
        }

        /// <summary>
        /// Perform a cartesian product of two relations.
        /// 
        /// This may be followed up by a Where clause to effectively conduct an inner join.
        /// </summary>
        /// <param name="left">Left side of the join.</param>
        /// <param name="right">Right side of the join.</param>
        /// <returns>A relation which returns {left values..., right values...} for every combination of left and right values.</returns>
        public static Relation Join(this Relation left, Relation right)
        {
            // The row count is the product of both sides, so 2 rows by 3 rows gives 6. A following
            // Where narrows this to an inner join.
            return new JoinView(left, right);
        }

        /// <summary>
        /// Calculate an aggregate value from a relation.
        /// </summary>
        /// <typeparam name="TAccumulate">Accumulator type</typeparam>
        /// <param name="source">Relation to aggregate.</param>
        /// <param name="columnName">The column to retrieve values to accumulate.</param>
        /// <param name="seed">Starting value of the accumulator.</param>
        /// <param name="accumulate">Accumulation function.</param>
        /// <returns>A relation which will return a single tuple containing the final value as a column named <c>columnName</c>.</returns>
        public static Relation Aggregate<TAccumulate>(this Relation source, string columnName, TAccumulate seed, Func<TAccumulate, dynamic, TAccumulate> accumulate)
        {
            // The seed is the accumulator before any tuple is seen, and accumulate folds in each
            // value of columnName. For example, seed 0 with (acc, v) => acc + (int)v over values
            // 1, 2, 3 yields a single tuple holding 6.
            return new AggregateView<TAccumulate>(source, columnName, seed, accumulate);
        }

        /// <summary>
        /// Concatenate two relations. Relation must be compatible (i.e. have the same number and type of columns).
        /// </summary>
        /// <param name="left">One relation to concatenate.</param>
        /// <param name="right">One relation to concatenate.</param>
        /// <returns>A relation which combines each of the tuples of <c>left</c> and <c>right</c> together.</returns>
        public static Relation Union(this Relation left, Relation right)
        {
            // Both inputs go to one view, so chaining unions nests views, as
            // RelationComposition.Union does.
            return new UnionView(left, right);
        }

        /// <summary>
        /// Rename a column in a relation.
        /// </summary>
        /// <param name="relation">Relation to rename a column in.</param>
        /// <param name="renameFrom">Old name of the column.</param>
        /// <param name="renameTo">New name of the column.</param>
        /// <returns>A relation with the column renamed.</returns>
        public static Relation Rename(this Relation relation, string renameFrom, string renameTo)
        {
            // The source and both names are passed to the view as given.
            return new RenameView(relation, renameFrom, renameTo);
        }

        /// <summary>
        /// Memoize this relation to a table.
        /// </summary>
        /// <param name="relation">The Relation to store.</param>
        /// <param name="target">Table to store <c>relation</c> in.</param>
        /// <returns>Disposable that cancels materialization.</returns>
        public static IDisposable MemoizeTo(this Relation relation, Table target)
        {
            // Construction is delegated to MemoizeConstructor. Keep the returned IDisposable and
            // dispose it to stop materializing into target.
            return MemoizeConstructor.MemoizeTo(relation, target);
        }
    }
}
