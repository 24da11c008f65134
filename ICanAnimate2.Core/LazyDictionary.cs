using System;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2
{
	/// <summary>
	/// Values are built once per key and kept until Flush or FlushItem. The constructor must return
	/// a non-null disposable, because flushing calls Dispose on it.
	/// </summary>
	public class LazyDictionary<TKey, TValue>
	{
		private Dictionary<TKey, System.Tuple<TValue, IDisposable>> mapping = 
			new Dictionary<TKey, System.Tuple<TValue, IDisposable>>();

		private Func<TKey, System.Tuple<TValue, IDisposable>> constructor;

		/// <summary>
		/// Create a new Lazy Dictionary and specify the constructor.
		/// The constructor gets passed the key and needs to return the value along with a disposable.
		/// </summary>
		public LazyDictionary(Func<TKey, System.Tuple<TValue, IDisposable>> constructor)
		{
			this.constructor = constructor;
		}

		public IEnumerable<TKey> AllocatedKeys()
		{
			// Returns a copy, so callers can flush keys while iterating.
			return mapping.Keys.ToList();
		}

		public TValue Get(TKey key)
		{
			System.Tuple<TValue, IDisposable> pair;
			if (mapping.TryGetValue(key, out pair))
				return pair.Item1;

		    pair = constructor(key);
			mapping.Add(key, pair);
		    return pair.Item1;
		}

		public void Flush()
		{
			// If a Dispose throws, the map is not cleared.
			mapping.Values.Select(x => x.Item2).ForEach(x => x.Dispose());
			mapping.Clear();
		}

		public void FlushItem(TKey key)
		{
			if (mapping.ContainsKey(key))
			{
				mapping[key].Item2.Dispose();
				mapping.Remove(key);
			}
		}

	}
}
