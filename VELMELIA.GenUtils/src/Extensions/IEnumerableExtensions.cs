using System;
using System.Collections.Generic;
using System.Linq;

namespace VELMELIA.GenUtils.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Checks run only when enumeration starts, because this is an iterator; the last batch may
        /// be short.
        /// </summary>
        public static IEnumerable<T[]> Batch<T>(this IEnumerable<T> input, int size)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (size < 1)
                throw new ArgumentOutOfRangeException(nameof(size), size, "Batch size must be at least 1. You asked for " + size);
            // The buffer is reused; ToArray copies it, so the arrays already yielded stay
            // unchanged.
            var listBuilder = new List<T>(size);

            foreach (var item in input)
            {
                listBuilder.Add(item);

                if (listBuilder.Count != size) continue;
                yield return listBuilder.ToArray();
                listBuilder.Clear();
            }

            if (listBuilder.Count > 0)
            {
                yield return listBuilder.ToArray();
            }
        }

        /// <summary>
        /// Searches for distinct elements depending on a given comparer.
        /// </summary>
        /// <typeparam name="T">The elements type</typeparam>
        /// <typeparam name="TDistinct">the type of discriminator</typeparam>
        /// <param name="source">List of elements</param>
        /// <param name="distinctSelector">Function to find the distinct element</param>
        /// <returns>List of distinct elements</returns>
        public static IEnumerable<T> DistinctBy<T, TDistinct>(this IEnumerable<T> source,
            Func<T, TDistinct> distinctSelector)
        {
            return DistinctBy(source, distinctSelector, null);
        }

        /// <summary>
        /// Searches for distinct elements depending on a given comparer.
        /// </summary>
        /// <typeparam name="T">The elements type</typeparam>
        /// <typeparam name="TDistinct">the type of discriminator</typeparam>
        /// <param name="source">List of elements</param>
        /// <param name="distinctSelector">Function to find the distinct element</param>
        /// <param name="comparer">The custom comparer</param>
        /// <returns>List of distinct elements</returns>
        public static IEnumerable<T> DistinctBy<T, TDistinct>(this IEnumerable<T> source,
            Func<T, TDistinct> distinctSelector, IEqualityComparer<TDistinct> comparer)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (distinctSelector == null)
                throw new ArgumentNullException(nameof(distinctSelector));
            // A null comparer means default equality; the first item wins for each key.
            var distinctCollection = new HashSet<TDistinct>(comparer);
            foreach (var item in source)
            {
                // Lazy and streaming; the first item seen for each key is kept in source order.
                if (distinctCollection.Add(distinctSelector(item)))
                    yield return item;
            }
        }

        /// <summary>
        /// Tells whether the current set is empty
        /// </summary>
        /// <typeparam name="T">The data type can be anything</typeparam>
        /// <param name="source">The collection</param>
        /// <returns>True if it contains no items</returns>
        public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();

        /// <summary>
        /// Null safe way to tell if something is empty.
        /// Basically the reverse of Queryable.Any
        /// </summary>
        /// <typeparam name="T">The data type can be anything</typeparam>
        /// <param name="source">The collection</param>
        /// <returns>True if it contains no items</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            if (source == null) return true;
            return !source.Any();
        }

        /// <summary>
        /// Throws on an empty source.
        /// </summary>
        public static T PickRandom<T>(this IEnumerable<T> source) => source.PickRandom(1).Single();

        public static IEnumerable<T> PickRandom<T>(this IEnumerable<T> source, int count) => source.Shuffle().Take(count);

        /// <summary>
        /// Sorts on a new Guid per item: uniform enough, but it costs O(n log n) and buffers the
        /// whole source.
        /// </summary>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source) => source.OrderBy(x => Guid.NewGuid());

        /// <summary>
        /// Throws on duplicate keys.
        /// </summary>
        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            this IEnumerable<KeyValuePair<TKey, TValue>> self) => self.ToDictionary(x => x.Key, x => x.Value);

        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(
            this IEnumerable<Tuple<TKey, TValue>> self) => self.ToDictionary(x => x.Item1, x => x.Item2);

        /// <summary>
        /// Throws on a duplicate key or a null key.
        /// </summary>
        public static SortedList<TKey, TValue> ToSortedList<TSource, TKey, TValue>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TValue> valueSelector)
        {
            var returnValue = new SortedList<TKey, TValue>();
            foreach (var item in source)
            {
                returnValue.Add(keySelector(item), valueSelector(item));
            }
            return returnValue;
        }
    }
}
