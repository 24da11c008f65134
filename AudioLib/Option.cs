/*
 * Represents a value that may be absent: Some always carries a non-null value and None throws when
 * its Value is read, so callers check IsSome or IsNone first. SomeOrNone turns a possibly null
 * reference into the matching case.
 */
using System;

namespace AudioLib
{
    public abstract class Option<T>
    {
        public abstract T Value { get; }
        public abstract bool IsSome { get; }
        public abstract bool IsNone { get; }
    }

    public sealed class Some<T> : Option<T>
    {
        T value;

        public Some(T value)
        {
            // For value types this check never fires, so Some of a struct such as TimeSpan always
            // succeeds.
            if (value == null)
                throw new ArgumentNullException("value", "Some value was null, use None instead");

            this.value = value;
        }

        public override T Value
        {
            get { return value; }
        }

        public override bool IsSome
        {
            get { return true; }
        }

        public override bool IsNone
        {
            get { return false; }
        }
    }

    public sealed class None<T> : Option<T>
    {
        public override T Value
        {
            get { throw new NotSupportedException("There is no value"); }
        }

        public override bool IsSome
        {
            get { return false; }
        }

        public override bool IsNone
        {
            get { return true; }
        }
    }

    public static class OptionExtensions
    {
        public static Option<T> SomeOrNone<T>(this T reference) where T : class
        {
            if (reference == null)
            {
                return new None<T>();
            }

            return new Some<T>(reference);
        }
    }
}
