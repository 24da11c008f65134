/*
 * Builds values lazily per key and counts references to them. AllocRef builds or reuses a value
 * and adds a reference. ReleaseRef removes one, and at the last reference it disposes the entry's
 * disposable, drops the entry and raises ValueUnloaded. Between DisableDealloc and EnableDealloc,
 * entries stay alive at zero references, and EnableDealloc then frees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2
{
	public class RefCountedLazyDictionary<TKey, TValue>
	{
		/// <summary>
		/// Each entry holds the count, the value and its disposable. Tuples are immutable, so every
		/// count change replaces the whole entry.
		/// </summary>
		private Dictionary<TKey, System.Tuple<int, TValue, IDisposable>> mapping =
			new Dictionary<TKey, System.Tuple<int, TValue, IDisposable>>();

		private Func<TKey, System.Tuple<TValue, IDisposable>> constructor;

		public event Action<TKey, TValue> ValueUnloaded;
		private bool deallocEnabled = true;

		/// <summary>
		/// Create a new Lazy Dictionary and specify the constructor.
		/// The constructor gets passed the key and needs to return the value along with a disposable.
		/// </summary>
		public RefCountedLazyDictionary(Func<TKey, System.Tuple<TValue, IDisposable>> constructor)
		{
			this.constructor = constructor;
		}

		public void EnableDealloc()
		{
			deallocEnabled = true;

			//ok unalloc objects
			foreach (var entry in mapping.Where(x => x.Value.Item1 <= 0).ToList())
			{
				entry.Value.Item3.Dispose();
				mapping.Remove(entry.Key);
				if (ValueUnloaded != null)
					ValueUnloaded(entry.Key, entry.Value.Item2);

			}
		}
		public void DisableDealloc()
		{
			deallocEnabled = false;
		}

		public IEnumerable<TKey> AllocatedKeys()
		{
			return mapping.Keys.ToList();
		}

		public int RefCount(TKey key)
		{
			System.Tuple<int, TValue, IDisposable> pair;
			if (mapping.TryGetValue(key, out pair))
				return pair.Item1;

			return 0;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a key that is not allocated, and leaves the count
		/// unchanged.
		/// </summary>
		public TValue GetAllocated(TKey key)
		{
			return mapping[key].Item2;
		}

		public TValue AllocRef(TKey key)
		{
			System.Tuple<int, TValue, IDisposable> pair;
			if (mapping.TryGetValue(key, out pair))
			{
				mapping[key] = new System.Tuple<int, TValue, IDisposable>(pair.Item1 + 1, pair.Item2, pair.Item3);
				return pair.Item2;
			}
			else
			{
				var tup = constructor(key);
				mapping.Add(key, new System.Tuple<int, TValue, IDisposable>(1, tup.Item1, tup.Item2));
				return tup.Item1;
			}
		}

		public void ReleaseRef(TKey key)
		{
			System.Tuple<int, TValue, IDisposable> pair;
			if (mapping.TryGetValue(key, out pair))
			{
				// With dealloc disabled, the count keeps falling and can reach zero or below (1,
				// then 0, then -1). A key that was never allocated is ignored.
				if (pair.Item1 <= 1 && deallocEnabled)
				{
					pair.Item3.Dispose();
					mapping.Remove(key);

					if (ValueUnloaded != null)
						ValueUnloaded(key, pair.Item2);
				}
				else
				{
					mapping[key] = new System.Tuple<int, TValue, IDisposable>(pair.Item1 - 1, pair.Item2, pair.Item3);
				}
			}

		}
	}
}
