using System;
using System.Collections.Generic;

namespace DraviDor.ViewModel
{
    /// <summary>
    /// Gives the zero-based position of the first matching element. Enumeration stops at that
    /// match.
    /// </summary>
    public static class EnumerableHelpers
    {
        /// <summary>
        /// If the predicate is not true for any element, returns -1.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, Predicate<T> predicate)
        {
            int i = 0;
            foreach (var v in source) {
                if (predicate(v)) {
                    return i;
                }
                i++;
            }
            return -1;
        }
    }
}
