/*
 * Memoizes a fill function per key: Get returns the stored value or calls the function once and
 * keeps its result, and Flush disposes every stored value that implements IDisposable before
 * emptying the cache.
 */
using System;
using System.Collections.Generic;

namespace ICanAnimate2
{
    public class BasicCache<keyType, valueType>
    {
        private Func<keyType, valueType> fillFunc;
        private Dictionary<keyType, valueType> entries = new Dictionary<keyType, valueType>();

        public BasicCache(Func<keyType, valueType> fillFunc)
        {
            this.fillFunc = fillFunc;
        }

        public valueType Get(keyType key)
        {
            if (entries.ContainsKey(key))
            {
                return entries[key];
            }

            // If the fill function throws, nothing is stored, so the next Get for that key calls
            // it again.
            valueType constructed = fillFunc(key);
            entries.Add(key, constructed);
            return constructed;
        }

        public void Flush()
        {
            foreach (var entry in entries)
            {
                var value = entry.Value;
                if (value is IDisposable)
                    (value as IDisposable).Dispose();
            }
            entries.Clear();
        }
    }
}
