/*
 * Folds any number of relations into one by chaining pairwise unions from left to right.
 */
using System.Linq;

namespace Relational2
{
    /// <summary>
    /// Static methods for combining relations.
    /// </summary>
    public static class RelationComposition
    {
        /// <summary>
        /// A static method for combining multiple relations.
        /// </summary>
        /// <param name="relations">Values to concatenate.</param>
        /// <returns>A single Relation that is the result of concatenating each Relation.</returns>
        public static Relation Union(params Relation[] relations)
        {
            if (relations.Length == 0)
            {
                // No input gives null, not an empty relation, so callers must check the result.
                return null;
            }
            Relation rel = relations[0];
            for (int i = 1; i < relations.Length; i++)
            {
                // Folds from the left: for a, b, c the result is Union(Union(a, b), c). A single
                // relation is returned as is.
                rel = LinqExtensions.Union(rel, relations[i]);
            }
            return rel;
        }
    }
}
