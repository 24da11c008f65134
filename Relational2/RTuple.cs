/*
 * Stores one row as a map from column name to value and exposes it to dynamic code, so row.Name
 * reads the Name column. A row is built by reflecting over an object's public properties and
 * fields, by copying another row with some values replaced, or from name and value pairs. Value
 * equality and a cached hash let rows live in the HashSet that a Table keeps. Get, Values and
 * ToString read the map for the query helpers and for display.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Relational2
{
    /// <summary>
    /// A single tuple of a relation result. Essentially a dynamic, uninstantiatable POD.
    /// </summary>
    public class RTuple : DynamicObject
    {
        /// <summary>
        /// Filled only by the constructors and never changed afterwards, which is what lets the
        /// hash be cached.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Null until GetHashCode first runs, then holds its result for the tuple's lifetime.
        /// </summary>
        private int? cachedHashCode = null;

        /// <summary>
        /// Create an RTuple from an arbitrary object by extracting its field/property values.
        /// </summary>
        /// <param name="obj">Object to extract from.</param>
        public RTuple(object obj)
        {
            // Adding keys one at a time throws if a name repeats, so each name appears once.
            foreach (var tuple in PublicPropertiesAndFields(obj))
            {
                values.Add(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// Create an RTuple from another RTuple, with extra values added.
        /// 
        /// If a value exists in both the new keys and the old keys, the new keys will replace the old ones.
        /// </summary>
        /// <param name="old">Old RTuple to operate on.</param>
        /// <param name="newValues">New values. All fields of newValues will be assigned as new values.</param>
        public RTuple(RTuple old, object newValues)
        {
            // Copying the dictionary leaves the old tuple, and its cached hash, untouched.
            this.values = old.values.ToDictionary(x => x.Key, x => x.Value);
            foreach (var tuple in PublicPropertiesAndFields(newValues))
            {
                // The indexer overwrites existing keys: old { a=1, b=2 } with new { b=5 } gives {
                // a=1, b=5 }.
                this.values[tuple.Item1] = tuple.Item2;
            }
        }

        /// <summary>
        /// Create an RTuple with a given key and value pair list.
        /// </summary>
        /// <param name="newValues">A list of key value pairs for the RTuple.</param>
        public RTuple(IEnumerable<KeyValuePair<string, object>> newValues)
        {
            // ToDictionary throws ArgumentException if two pairs share a key.
            this.values = newValues.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Convert a single value to an RTuple with one value.
        /// </summary>
        /// <param name="columnName">Value of the single singleton column.</param>
        /// <param name="value">Value of the single singleton cell.</param>
        /// <returns>An RTuple with one column and one value.</returns>
        public static RTuple MakeSingle(string columnName, object value)
        {
            // Builds single-cell rows: MakeSingle("Total", 6) gives { Total=6 }.
            return new RTuple(Enumerable.Repeat(new KeyValuePair<string, object>(columnName, value), 1));
        }

        /// <summary>
        /// Hook the dynamic runtime to mashall member requests.
        /// </summary>
        /// <param name="binder">Method of retrieving the member.</param>
        /// <param name="result">Result value. If the value was not found, the base implementation decides the result.</param>
        /// <returns>True if the column named actually exists.</returns>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Unknown names fall through to DynamicObject, whose default returns false, so reading
            // a missing member throws a RuntimeBinderException at the call site.
            if (values.ContainsKey(binder.Name))
            {
                result = values[binder.Name];
                return true;
            }

            return base.TryGetMember(binder, out result);
        }

        /// <summary>
        /// Get a value out of this tuple. Essentially like indexed access.
        /// </summary>
        /// <param name="key">Name of the column to retrieve.</param>
        /// <returns>Value of the column <c>key</c></returns>
        public object Get(string key)
        {
            // Throws KeyNotFoundException for a missing column, unlike dynamic access, which
            // throws a binder error.
            return values[key];
        }

        /// <summary>
        /// Get the values stored in the tuple.
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> Values
        {
            // Projecting to new pairs hands out a read-only sequence, so callers cannot cast it
            // back to the dictionary and change the row.
            get { return values.Select(x => new KeyValuePair<string,object>(x.Key, x.Value)); }
        }

        /// <summary>
        /// Represent the tuple as a string.
        /// </summary>
        /// <returns>String representation of the tuple.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ ");
            if(values.Count > 0)
            {
                // The first pair is written without a separator and the rest with a leading comma,
                // giving { a=1, b=2 }. An empty tuple prints with two spaces between the braces.
                sb.Append(values.First().Key).Append("=").Append(values.First().Value);
                foreach(var tuple in values.Skip(1))
                {
                    sb.Append(", ").Append(tuple.Key).Append("=").Append(tuple.Value);
                }                
            }
            sb.Append(" }");

            return sb.ToString();
        }

        /// <summary>
        /// Check if two tuples are equal.
        /// </summary>
        /// <param name="obj">Object to compare against. False if the object is null or not an RTuple.</param>
        /// <returns>True if both tuples have the same field names and values.</returns>
        public override bool Equals(object obj)
        {
            if(!(obj is RTuple))
            {
                return false;
            }

            RTuple other = (RTuple)obj;
            if (other.values.Count != values.Count)
            {
                return false;
            }

            foreach(var x in values)
            {
                if(!other.values.ContainsKey(x.Key))
                {
                    return false;
                }
                else
                {
                    if(!object.Equals(x.Value, other.values[x.Key]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Hash the RTuple for hashtable storage.
        /// </summary>
        /// <returns>Hash of the RTuple.</returns>
        public override int GetHashCode()
        {
            // The first call computes and stores the hash, and later calls return it unchanged.
            if (this.cachedHashCode.HasValue)
            {
                return this.cachedHashCode.Value;
            }

            // XOR of every key hash and value hash: with key a and value 1 the result is 0 ^
            // hash(a) ^ 1. XOR does not depend on order, so the same pairs give the same hash
            // however the dictionary lists them.
            this.cachedHashCode = this.values.OrderBy(x => x.Key).Aggregate(0, (acc, item) => acc ^ item.Key.GetHashCode() ^ (item.Value == null ? 0 : item.Value.GetHashCode()));

            return this.cachedHashCode.Value;
        }

        /// <summary>
        /// Compare two tuples.
        /// </summary>
        /// <param name="a">One tuple to compare. May be null.</param>
        /// <param name="b">One tuple to compare. May be null.</param>
        /// <returns>True if both tuples have the same field names and values.</returns>
        public static bool operator ==(RTuple a, RTuple b)
        {
            // If both refer to the same object, return true 
            if (Object.ReferenceEquals(a, b))
            {
                // The same reference, including both sides null, is equal without comparing
                // values.
                return true;
            }

            // Got to check for null references.
            if ((object)a == null || (object)b == null)
            {
                // A null on only one side is unequal. The object casts in the test above keep it
                // from recursing into this operator.
                return false;
            }

            return a.Equals(b);
        }

        /// <summary>
        /// Compare two tuples.
        /// </summary>
        /// <param name="a">One tuple to compare. May be null.</param>
        /// <param name="b">One tuple to compare. May be null.</param>
        /// <returns>False if both tuples have the same field names and values.</returns>
        public static bool operator !=(RTuple a, RTuple b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Yields lazily. An RTuple gives its own pairs directly, and any other object is read
        /// through reflection over its public readable properties and then its public fields, so an
        /// anonymous object such as new { a = 1 } becomes { a=1 }.
        /// </summary>
        private static IEnumerable<Tuple<string, object>> PublicPropertiesAndFields(object obj)
        {
            if (obj is RTuple)
            {
                foreach (var pair in ((RTuple)obj).values.Select(x => new Tuple<string, object>(x.Key, x.Value)))
                {
                    yield return pair;
                }
            }
            else
            {
                foreach (var property in obj.GetType().GetProperties())
                {
                    // Write-only properties have no getter and are skipped.
                    if (property.CanRead)
                    {
                        yield return new Tuple<string, object>(property.Name, property.GetValue(obj, null));
                    }
                }
                foreach (var field in obj.GetType().GetFields())
                {
                    yield return new Tuple<string, object>(field.Name, field.GetValue(obj));
                }
            }
        }
    }
}
