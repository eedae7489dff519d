using System;
using System.Collections.Generic;

namespace VELMELIA.GenUtils.Extensions
{
    public static class IListExtensions
    {
        /// <summary>
        /// One Random per thread, because Random is not thread-safe; each thread seeds its own when
        /// first used.
        /// </summary>
        [ThreadStatic] private static Random random;
        private static Random Rand => random ?? (random = new Random());

        /// <summary>
        /// Returns a list of indexes where <paramref name="selector" /> returns true;
        /// </summary>
        /// <typeparam name="T">Type parameter</typeparam>
        /// <param name="self">IList instance</param>
        /// <param name="selector">Equality comparator</param>
        /// <returns>A list of indexes</returns>
        public static IEnumerable<int> FindAllIndexes<T>(this IList<T> self, Func<T, bool> selector)
        {
            // Count is read on each pass, so changes to the list during lazy enumeration are
            // visible.
            for (var i = 0; i < self.Count; i++)
            {
                if (selector(self[i]))
                    yield return i;
            }
        }

        /// <summary>
        /// Throws on an empty list, since Next(0) returns 0 and index 0 is out of range.
        /// </summary>
        public static T RandomElement<T>(this IList<T> self)
        {
            var i = Rand.Next(self.Count);
            return self[i];
        }
    }
}
