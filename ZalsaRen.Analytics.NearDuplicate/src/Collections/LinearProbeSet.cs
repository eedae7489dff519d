/*
 * Keeps sets of integers in open-addressing arrays: each value is hashed to a home bucket and, on
 * collision, stepped forward one slot at a time, wrapping at the end, until it or an empty slot is
 * found. A stored zero marks an empty slot, so the 32-bit set tracks zero in a separate flag.
 * Before each insert the count is checked against 95% of the array length, and past that point
 * every value is rehashed into an array sized to the next larger prime from a fixed table. Only
 * adding, lookup, counting and enumeration work, and nothing can be removed.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate.Collections
{
    /// <summary>
    /// Set of int over an int[] table. Add(int) and Contains(long) are the working members, while
    /// the other ISet and ICollection members throw NotSupportedException.
    /// </summary>
    internal class Int32LinearProbeSet : ISet<int>
    {
        /// <summary>
        /// Growth sequence of slot counts, mostly about double the one before. A resize always
        /// takes the first entry above the current length.
        /// </summary>
        private static readonly int[] Primes = new[] {11, 19, 53, 97, 193, 389, 769, 1543, 3079, 
                                                            6151, 12289, 24593, 49157, 98317, 
                                                            196613, 393241, 786433, 1572869, 
                                                            3145739, 6291469, 12582917, 25165843, 
                                                            50331653, 100663319, 201326611, 
                                                            402653189, 805306457, 1610612741 };
        /// <summary>
        /// Kept below 1 so at least one slot stays empty, which the probe loops in Add and Contains
        /// rely on to stop.
        /// </summary>
        private const double MaxLoadFactor = 0.95;
        /// <summary>
        /// Element count at which the next Add grows the table. For example, 53 slots give (int)(53
        /// * 0.95) = 50.
        /// </summary>
        private int _resizeAt;

        private int[] _buckets;
        private int _elementCount;
        /// <summary>
        /// True once zero has been added. Zero is counted in _elementCount but never occupies a
        /// bucket.
        /// </summary>
        private bool containsZero;

        public Int32LinearProbeSet(IEnumerable<int> content) : this()
        {
            // Starts at the smallest prime, 11 slots, and lets Add grow the table while the
            // content is consumed.
            this.Resize(Primes.First());
            foreach (var item in content)
            {
                this.Add(item);
            }
        }
        
        public Int32LinearProbeSet(int elementCount)
        {
            int slotCount = GetSlotCount(elementCount);
            this.Resize(slotCount);
        }

        /// <summary>
        /// Leaves _buckets null, so Resize must run before any other call, as the public
        /// constructors and CreateForKnownSize do.
        /// </summary>
        private Int32LinearProbeSet()
        {
        }

        /// <summary>
        /// The first call only allocates. Later calls rehash every enumerated value into the new
        /// array, because bucket positions depend on the array length, while _elementCount is left
        /// unchanged. An enumerated zero is rejected by the inner Add, since any empty slot it
        /// reaches already equals zero.
        /// </summary>
        private void Resize(int slotCount)
        {
            if (_buckets == null)
            {
                this._buckets = new int[slotCount];
            }
            else
            {
                int[] bucketsCopy = new int[slotCount];
                foreach (int item in this)
                {
                    Add(item, bucketsCopy);
                }
                this._buckets = bucketsCopy;
            }
            _resizeAt = (int)(slotCount * MaxLoadFactor);
        }

        /// <summary>
        /// Picks the first prime above half the expected count. For example, 100 gives min 50 and
        /// 53 slots, so the table grows once the count reaches 50.
        /// </summary>
        private static int GetSlotCount(int elementCount)
        {
            var min = elementCount / 2;
            return Primes.First(x => x > min);
        }

        public bool Add(int value)
        {
            // Zero is tracked by the flag alone and never reaches the probe below.
            if (value == default(int))
            {
                if (containsZero)
                    return false;
                containsZero = true;
                _elementCount++;
                return true;
            }
            // Checked before inserting so the probe below always finds an empty slot. A duplicate
            // can still trigger growth even though it adds nothing.
            if (_elementCount >= _resizeAt)
            {
                Resize(Primes.First(x => x > _buckets.Length));
            }
            var result = Add(value, _buckets);
            if (result) _elementCount++;
            return result;
        }

        /// <summary>
        /// Returns false on meeting value along the probe path from its home bucket, or true after
        /// writing it into the first empty slot. It takes the array as a parameter so Resize can
        /// fill a new one.
        /// </summary>
        private static bool Add(int value, int[] buckets)
        {
            // The hash is never negative, so the remainder is a valid index. For example, 5 in 53
            // slots lands in bucket 5.
            var bucketIndex = GetHashCodeInternal(value) % buckets.Length;
            var potentiallyExistingValue = buckets[bucketIndex];

            if (potentiallyExistingValue == value)
            {
                return false;
            }

            if (potentiallyExistingValue != default(int))
            {
                var length = buckets.Length;

                while (true)
                {
                    bucketIndex++;
                    if (bucketIndex == length)
                        bucketIndex = 0;

                    potentiallyExistingValue = buckets[bucketIndex];

                    if (potentiallyExistingValue == value)
                        return false;

                    if (potentiallyExistingValue == default(int))
                        break;
                }
            }

            buckets[bucketIndex] = value;
            return true;
        }

        /// <summary>
        /// Walks the same probe path as Add and stops at a match or at the first empty slot. Zero,
        /// when present, is answered from the flag.
        /// </summary>
        public bool Contains(long value)
        {
            if (value == 0 && containsZero)
                return true;
            var bucketIndex = GetHashCodeInternal(value) % _buckets.Length;
            var valueInBuckets = _buckets[bucketIndex];

            if (valueInBuckets == default(int))
                return false;

            if (valueInBuckets == value)
                return true;

            Int32 length = _buckets.Length;

            while (true)
            {
                bucketIndex++;
                if (bucketIndex == length)
                    bucketIndex = 0;

                valueInBuckets = _buckets[bucketIndex];

                if (valueInBuckets == 0)
                    return false;

                if (valueInBuckets == value)
                    return true;
            }
        }

        /// <summary>
        /// Folds bits from position 24 upward into the low bits, then clears the sign bit. Values
        /// below 2^24 hash to themselves, and -1 becomes -1 ^ -1 = 0.
        /// </summary>
        private static int GetHashCodeInternal(Int64 value)
        {
            return unchecked((int)((value ^ value >> 24) & 0x7FFFFFFF));
        }

        public IEnumerator<int> GetEnumerator()
        {
            // Yields buckets in array order, skipping empty slots, with zero appended last. The
            // order changes after any resize.
            var res = _buckets.Where(value => value != default(int));
            if (containsZero)
                res = res.Concat(new[] { 0 });
            return res.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Sizes the array to count / 0.95 slots, at least one. That length need not be prime, and
        /// later growth moves to the first prime above it.
        /// </summary>
        public static Int32LinearProbeSet CreateForKnownSize(int count)
        {
            var lps = new Int32LinearProbeSet();
            lps.Resize(Math.Max(1, (int)(count / MaxLoadFactor)));
            return lps;
        }
        /// <summary>
        /// The void ICollection Add is closed off, so callers use the bool Add on the class type.
        /// </summary>
        void ICollection<int>.Add(int item)
        {
            throw new NotSupportedException();
        }

        public void UnionWith(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public void IntersectWith(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public void ExceptWith(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public void SymmetricExceptWith(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool IsSubsetOf(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool IsSupersetOf(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool IsProperSupersetOf(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool IsProperSubsetOf(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool Overlaps(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public bool SetEquals(IEnumerable<int> other)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(int item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(int[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public bool Remove(int item)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            // Includes zero when it has been added.
            get { return _elementCount; }
        }

        public bool IsReadOnly
        {
            get { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// Same probing scheme over long values, without a separate zero flag, exposing only Add,
    /// Contains, Count and enumeration.
    /// </summary>
    internal class Int64LinearProbeSet : IEnumerable<Int64>
    {
        private static readonly int[] Primes = new[] {11, 19, 53, 97, 193, 389, 769, 1543, 3079, 
                                                            6151, 12289, 24593, 49157, 98317, 
                                                            196613, 393241, 786433, 1572869, 
                                                            3145739, 6291469, 12582917, 25165843, 
                                                            50331653, 100663319, 201326611, 
                                                            402653189, 805306457, 1610612741 };
        private const double MaxLoadFactor = 0.95;
        private int _resizeAt;

        private Int64[] _buckets;
        private int _elementCount;
        public int Count { get { return _elementCount; } }
        /// <summary>
        /// The parameter only sizes the table, taking the first prime above half of it.
        /// </summary>
        public Int64LinearProbeSet(int shingleCount)
        {
            var slotCount = GetSlotCount(shingleCount);
            this.Resize(slotCount);
        }

        private Int64LinearProbeSet()
        {
        }

        private void Resize(int slotCount)
        {
            if (_buckets == null)
            {
                this._buckets = new long[slotCount];
            }
            else
            {
                var bucketsCopy = new long[slotCount];
                foreach (var item in this)
                {
                    Add(item, bucketsCopy);
                }
                this._buckets = bucketsCopy;
            }
            _resizeAt = (int)(slotCount * MaxLoadFactor);
        }

        private static int GetSlotCount(int shingleCount)
        {
            var min = shingleCount / 2;
            return Primes.First(x => x > min);
        }

        public bool Add(Int64 value)
        {

            // Grows before inserting so an empty slot always remains to end probing.
            if (_elementCount >= _resizeAt)
            {
                Resize(Primes.First(x => x > _buckets.Length));
            }
            var result = Add(value, _buckets);
            if (result) _elementCount++;
            return result;
        }

        /// <summary>
        /// Same logic as the 32-bit inner Add: a match returns false, otherwise the value goes into
        /// the first empty slot after its home bucket.
        /// </summary>
        private static bool Add(Int64 value, Int64[] buckets)
        {
            var bucketIndex = GetHashCodeInternal(value) % buckets.Length;
            var potentiallyExistingValue = buckets[bucketIndex];

            if (potentiallyExistingValue == value)
            {
                return false;
            }

            if (potentiallyExistingValue != 0L)
            {
                var length = buckets.Length;

                while (true)
                {
                    bucketIndex++;
                    if (bucketIndex == length)
                        bucketIndex = 0;

                    potentiallyExistingValue = buckets[bucketIndex];

                    if (potentiallyExistingValue == value)
                        return false;

                    if (potentiallyExistingValue == 0L)
                        break;
                }
            }

            buckets[bucketIndex] = value;
            return true;
        }

        /// <summary>
        /// Stops at a match or at the first empty slot, which the load factor guarantees exists.
        /// </summary>
        public bool Contains(Int64 value)
        {
            var bucketIndex = GetHashCodeInternal(value) % _buckets.Length;
            var valueInBuckets = _buckets[bucketIndex];

            if (valueInBuckets == 0L)
                return false;

            if (valueInBuckets == value)
                return true;

            Int32 length = _buckets.Length;

            while (true)
            {
                bucketIndex++;
                if (bucketIndex == length)
                    bucketIndex = 0;

                valueInBuckets = _buckets[bucketIndex];

                if (valueInBuckets == 0)
                    return false;

                if (valueInBuckets == value)
                    return true;
            }
        }

        /// <summary>
        /// Bits 24 through 54 of the value are folded into the kept low 31 bits, so part of the
        /// upper half also influences the bucket.
        /// </summary>
        private static int GetHashCodeInternal(Int64 value)
        {
            return unchecked((int)((value ^ value >> 24) & 0x7FFFFFFF));
        }

        public IEnumerator<Int64> GetEnumerator()
        {
            // Array order, with empty slots skipped.
            return _buckets.Where(value => value != 0).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Same sizing as the 32-bit set. The private constructor leaves _buckets null until this
        /// Resize.
        /// </summary>
        public static Int64LinearProbeSet CreateForKnownSize(int count)
        {
            var lps = new Int64LinearProbeSet();
            lps.Resize(Math.Max(1, (int)(count / MaxLoadFactor)));
            return lps;
        }
    }
}
