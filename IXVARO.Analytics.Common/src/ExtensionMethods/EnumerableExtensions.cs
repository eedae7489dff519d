using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace IXVARO.Analytics.Common.ExtensionMethods
{
    public static class EnumerableExtensions
    {
        private static BlockingRandom _rand;

        private static BlockingRandom Rand
        {
            // Lazy creation without a lock, so concurrent first calls may each build an instance
            // and one wins.
            get { return _rand ?? (_rand = new BlockingRandom()); }
        }

        public static DataTable ToDocIdTable(this IEnumerable<string> ids)
        {
            var table = new DataTable();
            table.Columns.Add("DocId", typeof (string));
            foreach (var s in ids)
            {
                var row = table.NewRow();
                row["DocId"] = s;
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// Lazily batches a IEnumerable into specified batch size or less.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="input">The input.</param>
        /// <param name="size">The size to batch the IEnumerable.</param>
        /// <returns>
        /// The input IEnumerable, batched into the specified size.
        /// </returns>
        public static IEnumerable<IList<T>> Batch<T>(this IEnumerable<T> input, int size)
        {
            // A size of zero or less never fills a batch, so all input comes back as one final
            // batch. A negative size throws from the List capacity.
            var budget = new List<T>(size);
            foreach (var item in input)
            {
                budget.Add(item);
                if(budget.Count == size)
                {
                    // This is safe for propogation of exceptions. 
                    // The exception propogates in the context of the
                    // caller of MoveNext.
                    yield return budget;
                    // A new list is started so that a previously yielded batch
                    // is not modified afterwards.
                    budget = new List<T>(size);
                }
            }
            if (budget.Count > 0) 
                yield return budget;
        }

        public static IList<IList<T>> Bucket<T>(this IEnumerable<T> input, int bucketCount)
        {
            // A bucketCount of zero gives an empty list and then a modulo by zero on the first
            // item. With count 3, items 0..4 land in buckets 0,1,2,0,1.
            var buckets = Enumerable.Range(1, bucketCount).Select(x => (IList<T>) new List<T>()).ToList();
            var cursor = 0;
            foreach (var item in input)
            {
                buckets[cursor%bucketCount].Add(item);
                ++cursor;
            }
            return buckets;
        }

        public static IList<IList<T>> RandomPartition<T>(this IEnumerable<T> input, int partitionCount)
        {
            // Buckets are uneven in size because each item goes to a random partition; some may
            // stay empty.
            if(partitionCount < 2) throw new ArgumentException("Cannot create fewer than 2 partitions", "partitionCount");
            var partitions = Enumerable.Range(1, partitionCount).Select(x => (IList<T>) new List<T>()).ToList();
            foreach (var item in input)
            {
                partitions[Rand.Next(partitionCount)].Add(item);
            }
            return partitions;
        }

        public static void Iterate<T>(this IEnumerable<T> input, Action<T> action)
        {
            foreach (var item in input)
                action(item);
        }

        /// <summary>
        /// Returns a sequence of n grams (an array of length n) encapsulating the input sequence. Yields 
        /// sequence from index 0 ..n-1, then 1..n. A n-gram sequence of length m (where m >= n) will result in
        /// a sequence of arrays of length n containing m - (n - 1) elements. An exception is that if m < n,
        /// where m is the count of elements in the sequence, then the sequence is padded by default values until
        /// the length of the items is n.
        /// </summary>
        /// <typeparam name="T">The type of the elements</typeparam>
        /// <param name="input">The original sequence of (T)okens</param>
        /// <param name="gramLength">The n-length to use in creating grams</param>
        /// <returns>A sequence of n-length arrays containing elements from the input</returns>
        public static IEnumerable<T[]> Shingle<T>(this IEnumerable<T> input, int gramLength)
        {
            if(gramLength <= 0) throw new InvalidOperationException("Cannot generate shingles of nonpositive length");
            // Length 1 is handled separately so that an empty input yields nothing, matching the
            // ring logic with no padding path.
            if (gramLength == 1) return from x in input
                                        select new[] {x};
            return GetNontrivialShingles(input, gramLength);
        }

        private static IEnumerable<T[]> GetNontrivialShingles<T>(IEnumerable<T> input, int gramLength)
        {
            // The array is a ring buffer of the last gramLength items. With n=3 and input a,b,c,d,
            // the grams are [a,b,c] and then [b,c,d].
            var shingles = new T[gramLength];
            var cursor = 0;
            foreach (var item in input)
            {
                shingles[cursor % gramLength] = item;
                if (++cursor >= gramLength)
                {
                    var gram = new T[gramLength];
                    for(var i = 0; i < gramLength; i++)
                    {
                        // We get the value at i + cursor %gramLength to
                        // get the beginning of the last n-gram
                        gram[i] = shingles[(cursor + i)%gramLength];
                    }
                    yield return gram;
                }
            }
            // Special case: if the sequence contained 0 < m < n elements, a
            // single n-gram is produced that contains the m elements followed
            // by n - m default values as padding.
            if (cursor < gramLength && cursor > 0)
            {
                // We still want our default padded values
                yield return shingles.Take(gramLength).ToArray();
            }
        }

        public static byte[] ToByteArray(this IList<int> self)
        {
            // Each int uses 4 bytes in BitConverter's machine byte order, which ToIntArray
            // reverses on the same byte order.
            var bytes = new byte[self.Count * 4];
            for (var i = 0; i < self.Count; i++)
            {
                Array.Copy(BitConverter.GetBytes(self[i]), 0, bytes, i*4, 4);
            }
            return bytes;
        }
        
        public static int[] ToIntArray(this byte[] self)
        {
            // Trailing bytes beyond a multiple of 4 are ignored. For example, 10 bytes give 2
            // ints.
            var ints = new int[self.Length/4];
            for (var i = 0; i < ints.Length; i++)
            {
                ints[i] = BitConverter.ToInt32(self, i*4);
            }
            return ints;
        }

        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<Tuple<TKey, TValue>> self)
        {
            // Duplicate keys throw, as with Enumerable.ToDictionary.
            return self.ToDictionary(x => x.Item1, x => x.Item2);
        }

        public static IDictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> self)
        {
            return self.ToDictionary(x => x.Key, x => x.Value);
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> self)
        {
            return new HashSet<T>(self);
        }

        public static IEnumerable<T> WithCancellation<T>(this IEnumerable<T> self, CancellationToken token)
        {
            foreach (var item in self)
            {
                // Checked before each yield, so cancellation stops before the next item is handed
                // out but not during the consumer's own work.
                token.ThrowIfCancellationRequested();
                yield return item;
            }
        }

        public static void ForAll<T>(this IEnumerable<T> self, Action<T> action)
        {
            foreach (var item in self)
                action(item);
        }
    }
}
