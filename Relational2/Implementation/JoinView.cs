/*
 * Computes a natural join of two relations: tuples pair up when all same-named columns hold equal
 * values, and with no shared names every pair matches. The column split is worked out in the
 * constructor and used by Join for both the full Tuples result and incremental updates.
 * Subscribing listens to both sides and forwards each side's change joined against the other
 * side's current tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relational2.Implementation
{
    /// <summary>
    /// Join view implementation.
    /// </summary>
    public class JoinView : Relation
    {
        // arguments
        private Relation left;
        private Relation right;

        // cached calculated values
        private readonly IEnumerable<string> commonColumns;
        private readonly IEnumerable<string> columnsFromLeft;
        private readonly IEnumerable<string> columnsFromRight;
        private readonly IEnumerable<Column> columns;
        private readonly bool noCommonColumns;

        /// <summary>
        /// Creates join view from input relations.
        /// </summary>
        /// <param name="left">Left side relation.</param>
        /// <param name="right">Right side relation.</param>
        public JoinView(Relation left, Relation right)
        {
            this.left = left;
            this.right = right;

            IEnumerable<string> leftColumnNames = left.Columns.Select(x => x.Name);
            IEnumerable<string> rightColumnNames = right.Columns.Select(x => x.Name);
            // These are deferred LINQ queries over the column names, so they are evaluated again
            // each time Join enumerates them.
            commonColumns = leftColumnNames.Intersect(rightColumnNames);
            columnsFromLeft = leftColumnNames.Except(rightColumnNames);
            columnsFromRight = rightColumnNames.Except(leftColumnNames);

            // Left columns come first, shared ones included, followed by columns found only on the
            // right.
            columns = left.Columns.Union(right.Columns.Where(x => columnsFromRight.Contains(x.Name)));
                        
            noCommonColumns = commonColumns.Count() == 0;
        }

        /// <summary>
        /// Gets columns of joined sets.
        /// </summary>
        public IEnumerable<Column> Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Implements observable interface. 
        /// </summary>
        /// <param name="listener">Observer</param>
        /// <returns>Subscription destructor.</returns>
        public IDisposable Subscribe(RelationChangeListener listener)
        {
            var leftDispose = left.Subscribe(change =>
                {
                    // A left change is joined against the right side's present tuples, so an added
                    // left tuple with no partner yields an empty change, which is still sent.
                    var converted = new RelationChange(Join(change.ItemsAdded, right.Tuples), 
                                                       Join(change.ItemsRemoved, right.Tuples));
                    listener.OnChange(converted);
                });
            // The left side's first change already joins every current tuple of both sides, so the
            // right side's first change, its snapshot, is skipped.
            bool rightInitialized = false;
            var rightDispose = right.Subscribe(change =>
                {
                    if (!rightInitialized)
                    {
                        rightInitialized = true;
                        return;
                    }
                    var converted = new RelationChange(Join(left.Tuples, change.ItemsAdded),
                                                       Join(left.Tuples, change.ItemsRemoved));
                    listener.OnChange(converted);
                });
            // Disposing the result ends both subscriptions, left first.
            return new AnonymousDisposable(() =>
                {
                    leftDispose.Dispose();
                    rightDispose.Dispose();
                });
        }

        public IEnumerable<RTuple> Tuples
        { 
            get
            {
                return Join(left.Tuples, right.Tuples);
            }
        }

        /// <summary>
        /// Runs a lazy nested loop in which right is enumerated once per left item, so results
        /// reflect the sources at enumeration time.
        /// </summary>
        private IEnumerable<RTuple> Join(IEnumerable<RTuple> left, IEnumerable<RTuple> right)
        {
            foreach (var leftItem in left)
            {
                foreach (var rightItem in right)
                {
                    // With no common columns every pair joins, giving a cross product; otherwise
                    // all shared values must be equal.
                    if (!noCommonColumns && !commonColumns.All(x => object.Equals(leftItem.Get(x), rightItem.Get(x))))
                    {
                        continue;
                    }

                    var list = new List<KeyValuePair<string, object>>();

                    foreach (var leftColumn in columnsFromLeft)
                    {
                        list.Add(new KeyValuePair<string,object>(leftColumn, leftItem.Get(leftColumn)));
                    }

                    foreach (var rightColumn in columnsFromRight)
                    {
                        list.Add(new KeyValuePair<string,object>(rightColumn, rightItem.Get(rightColumn)));
                    }

                    // Values go out as left-only, then right-only, then shared ones taken from the
                    // left. For left (A=1, B=2) and right (B=2, C=3) the result is (A=1, C=3,
                    // B=2), while right (B=5, C=3) is skipped.
                    foreach (var commonColumn in commonColumns)
                    {
                        list.Add(new KeyValuePair<string,object>(commonColumn, leftItem.Get(commonColumn)));
                    }

                    yield return new RTuple(list);
                }
            }
        }
    }
}
