using System;

namespace ICanAnimate2
{
    /// <summary>
    /// The exception a switch throws for a value it has no case for.
    /// </summary>
    public static class UnexpectedEnumValue
    {
        public static Exception Exception(object value)
        {
            return new InvalidOperationException("Unexpected value: " + value);
        }
    }
}
