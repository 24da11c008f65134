/*
 * Returns the zero-based position of the first element matching the predicate, or -1 when none
 * does, including an empty sequence.
 */
using System;
using System.Collections.Generic;

namespace ICanAnimate2.ViewModel
{
	public static class EnumerableHelpers
	{
		public static int IndexOf<T>(this IEnumerable<T> source, Predicate<T> predicate)
		{
			int currentIndex = 0;
			foreach (var x in source)
			{
				if (predicate(x)) return currentIndex;

				currentIndex++;
			}

			return -1;
		}
	}
}
