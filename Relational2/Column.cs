/*
 * Describes a table column as a type and name pair with value equality, so two Column objects
 * built separately with the same type and name compare and hash as equal. TableDesc and Table
 * build and hold these.
 */
using System;

namespace Relational2
{
    /// <summary>
    /// A structure that describes a column with a name and type.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// The type of the column's values.
        /// </summary>
        public readonly Type Type;
        /// <summary>
        /// The name of the column.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Construct a Column object.
        /// </summary>
        /// <param name="type">The type of the values in this column.</param>
        /// <param name="name">The name of the column.</param>
        public Column(Type type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>
        /// Compare the Column to another object.
        /// </summary>
        /// <param name="obj">Object to compare against.</param>
        /// <returns>True if the object is a Column and has the same Type and Name as this one.</returns>
        public override bool Equals(object obj)
        {
            // The is test is false for null, so Equals(null) returns false rather than throwing.
            if (!(obj is Column))
            {
                return false;
            }

            Column other = (Column)obj;
            // Both parts must match. String == is ordinal and case-sensitive, so a column named Id
            // and one named id are different.
            return Type == other.Type && Name == other.Name;
        }

        /// <summary>
        /// Hash of Column
        /// </summary>
        /// <returns>Hash of Column</returns>
        public override int GetHashCode()
        {
            // XOR of both hashes keeps equal columns hashing equally. It requires Type and Name to
            // be non-null.
            return Type.GetHashCode() ^ Name.GetHashCode();
        }

        /// <summary>
        /// Compare two Columns
        /// </summary>
        /// <param name="a">One Column to compare. May be null.</param>
        /// <param name="b">One Column to compare. May be null.</param>
        /// <returns>True if both a and b have equal Type and Name.</returns>
        public static bool operator ==(Column a, Column b)
        {
            // If both refer to the same object, return true 
            if (Object.ReferenceEquals(a, b))
            {
                // The same reference, including both sides null, is equal without calling Equals.
                return true;
            }

            // Got to check for null references.
            if ((object)a == null || (object)b == null)
            {
                // A null on only one side is unequal. The casts to object in the test above make
                // it a plain reference check instead of a recursive call to this operator.
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Compare two Columns
        /// </summary>
        /// <param name="a">One Column to compare. May be null.</param>
        /// <param name="b">One Column to compare. May be null.</param>
        /// <returns>True if a and b do not have the same type and name.</returns>
        public static bool operator !=(Column a, Column b)
        {
            // Defined through == so that the two operators can never disagree.
            return !(a == b);
        }
    }
}
