using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviDor.Model
{
	public static class LinqExtensions
	{
		/// <summary>
		/// The element with the largest key (the first of equals).
		/// </summary>
		public static T Max<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			return items.Aggregate((best, x) => Comparer<TKey>.Default.Compare(key(x), key(best)) > 0 ? x : best);
		}

		/// <summary>
		/// The element with the smallest key (the first of equals).
		/// </summary>
		public static T Min<T, TKey>(IEnumerable<T> items, Func<T, TKey> key)
		{
			return items.Aggregate((best, x) => Comparer<TKey>.Default.Compare(key(x), key(best)) < 0 ? x : best);
		}
	}
}
