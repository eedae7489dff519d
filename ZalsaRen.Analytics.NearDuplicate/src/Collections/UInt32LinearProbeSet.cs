/*
 * Keeps a set of unsigned 32-bit values in one open-addressing array with linear probing, where a
 * zero bucket means empty. Zero itself cannot live in the array, so a separate flag records it,
 * and it still counts toward the element count. Public Add grows the array to a larger prime from
 * the table once the count reaches the load threshold, rehashing through the enumerator. Contains
 * and the private Add start at the hash slot and probe forward, wrapping at the end, until they
 * meet the value or an empty bucket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZalsaRen.Analytics.NearDuplicate.Collections
{
    internal class UInt32LinearProbeSet : IEnumerable<uint>
    {
        private const double MaxLoadFactor = 0.95;

        /// <summary>
        /// Ascending candidate bucket counts; initial sizing and each growth step pick the first
        /// entry above a bound.
        /// </summary>
        private static readonly int[] Primes = {
            11,
            19,
            53,
            97,
            193,
            389,
            769,
            1543,
            3079,
            6151,
            12289,
            24593,
            49157,
            98317,
            196613,
            393241,
            786433,
            1572869,
            3145739,
            6291469,
            12582917,
            25165843,
            50331653,
            100663319,
            201326611,
            402653189,
            805306457,
            1610612741
        };

        /// <summary>
        /// Floor of slot count times MaxLoadFactor, which is always below the slot count; since Add
        /// checks it before inserting, at least one bucket stays empty, and that empty bucket is
        /// what ends every probe loop.
        /// </summary>
        private int _resizeAt;
        private uint[] _buckets;

        private int _elementCount;

        public int Count
        {
            get { return _elementCount; }
        }

        public UInt32LinearProbeSet(IEnumerable<uint> content) : this()
        {
            Resize(Primes.First());
            foreach (var u in content)
            {
                Add(u);
            }
        }

        /// <summary>
        /// Sizes for half the expected count: 100 gives half 50, the first prime above it is 53,
        /// and the threshold is (int)(53 * 0.95) = 50. A negative count wraps to a large unsigned
        /// value.
        /// </summary>
        public UInt32LinearProbeSet(int elementCount)
        {
            var slotCount = GetSlotCount(elementCount);
            Resize(slotCount);
        }

        private UInt32LinearProbeSet()
        {
        }

        private void Resize(int slotCount)
        {
            if (_buckets == null)
            {
                _buckets = new uint[slotCount];
            }
            else
            {
                uint[] newBuckets = new uint[slotCount];
                // Rehashing reads the old array through the enumerator. Zero is enumerated too,
                // but the static Add returns false for it, because an empty bucket compares equal
                // to zero, so zero stays flag-only.
                foreach (var u in this)
                {
                    Add(u, newBuckets);
                }
                _buckets = newBuckets;
            }

            _resizeAt = (int)(slotCount*MaxLoadFactor);
        }

        private static int GetSlotCount(int shingleCount)
        {
            var half = (uint)shingleCount/2;

            return Primes.First(x => x > half); // primes will never return zero
        }

        private bool containsZero;

        public bool Add(uint value)
        {
            // Zero is tracked by the flag alone and never reaches the bucket insert below.
            if (value == 0)
            {
                if (containsZero)
                    return false;
                containsZero = true;
                _elementCount++;
                return true;
            }

            // With 11 slots the threshold is 10, so the insert that finds 10 elements already
            // counted first grows the array to 19.
            if (_elementCount >= _resizeAt)
                Resize(Primes.First(x => x > _buckets.Length));

            var result = Add(value, _buckets);

            if (result)
                _elementCount++;

            return result;
        }

        private static bool Add(uint value, uint[] buckets)
        {
            int index = GetHashCodeInternal(value)%buckets.Length;
            uint bucket = buckets[index];
            if (bucket == value)
                return false;
            if (bucket != 0)
            {
                var len = buckets.Length;
                index++;
                while (true)
                {
                    if (index == len)
                        index = 0;
                    bucket = buckets[index];
                    if (bucket == value)
                        return false;
                    if (bucket == 0)
                        break;
                    index++;
                }
            }
            buckets[index] = value;
            return true;
        }

        /// <summary>
        /// A value outside the uint range can never equal a stored bucket, so it probes to an empty
        /// slot and returns false.
        /// </summary>
        public bool Contains(long value)
        {
            if (value == 0 && containsZero)
                return true;

            int index = GetHashCodeInternal(value)%_buckets.Length;
            uint bucket = _buckets[index];
            if (bucket == 0)
            {
                return false;
            }
            if (bucket == value)
            {
                return true;
            }
            var len = _buckets.Length;
            index++;
            while (true)
            {
                if (index == len)
                    index = 0;
                bucket = _buckets[index];
                if (bucket == 0)
                {
                    break;
                }
                if (bucket == value)
                {
                    return true;
                }
                index++;
            }
            return false;
        }

        private static int GetHashCodeInternal(long value)
        {
            // Folds bits 24 and up into the low bits, then clears the sign bit so the modulo index
            // is non-negative; 0x01000005 shifts to 1 and gives 0x01000004.
            return (int)((value ^ value >> 24) & 0x7FFFFFFF);
        }

        public IEnumerator<uint> GetEnumerator()
        {
            // Lazily yields occupied buckets in slot order, then zero last when flagged; the array
            // read here is the one current at this call.
            var raw = _buckets.Where(value => value != 0);
            if (containsZero)
                raw = raw.Concat(new uint[] { 0 });
            return raw.GetEnumerator();

        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static UInt32LinearProbeSet CreateForKnownSize(int count)
        {
            var result = new UInt32LinearProbeSet();
            // Sizes so count fits under the load factor: 100 gives 105 slots and threshold 99; 0
            // gives one slot and threshold 0, so the first non-zero insert grows to 11.
            result.Resize(Math.Max((int)(count / MaxLoadFactor), 1));
            return result;
        }
    }
}
