/*
 * Presents a read-only window of Count items from a source list, starting at a fixed offset,
 * without copying. Reads go through the indexer, which adds the offset to each position, and every
 * mutating member throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IXVARO.Analytics.Common.DataStructures
{
    /// <summary>
    /// Generic substring of a list
    /// </summary>
    [Obsolete("Dont use this class.  Deprecated.")]
    public class ListSubstring<T> : IList<T>
    {
        readonly IList<T> Source;
        readonly int ListIndex;
        static readonly IEqualityComparer<T> Comparer = EqualityComparer<T>.Default;

        [Obsolete("Dont use this class.  Deprecated.")]
        public ListSubstring(IList<T> source, int index, int length = -1)
        {
            Source = source;
            ListIndex = index;            
            Count = length;
            // A negative length means "to the end": with a source of 10 items and index 3, Count
            // becomes 7.
            if (length < 0) Count = (Source.Count - index);
        }
        #region IList<T> Members

        public T this[int index]
        {
            get
            {
                // Bounds are checked against the window, not the source, so index 7 of a 7-item
                // window throws even when the source holds more items.
                if (index < 0 || (Count >= 0 && index >= Count)) throw new ArgumentOutOfRangeException("index");
                return Source[ListIndex + index];
            }
            set { throw new NotSupportedException(); }
        }

        public int Count { get; private set; }

        public bool IsReadOnly { get { return true; } }


        public void Add(T item) { throw new NotSupportedException(); }

        public void Clear() { throw new NotSupportedException(); }

        public bool Contains(T item) { return IndexOf(item) >= 0; }

        public void CopyTo(T[] array, int arrayIndex)
        {
            for (int i = 0; i < Count; i++)
                array[arrayIndex + i] = this[i];
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Enumeration walks the source from its start and skips ListIndex items, rather than
            // going through the indexer.
            return Source.Skip(ListIndex).Take(Count).GetEnumerator();
        }

        public int IndexOf(T item)
        {
            for (int i = 0; i < Count; i++)
                if (Comparer.Equals(item, this[i])) return i;

            return -1;
        }

        public void Insert(int index, T item) { throw new NotSupportedException(); }

        public bool Remove(T item) { throw new NotSupportedException(); }

        public void RemoveAt(int index) { throw new NotSupportedException(); }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

    }
}
