/*
 * Stores a set of non-negative integers as bits in a growing list of 64-bit words, where value n
 * is bit n % 64 of word n / 64. Add appends zero words until the target word exists, while
 * Contains and Remove treat a value past the last word as absent. Remove only clears bits, so
 * words stay allocated until Clear empties the list. Count adds up the set bits of every word, and
 * enumeration checks each bit position up to the last word. The set-algebra members throw
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IXVARO.Analytics.Common.DataStructures
{
	public class BitArrayIntegerCollection : ISet<int>
	{
		/// <summary>
		/// Word width used by Index, by the enumeration bound and by the bit masks; it matches the
		/// 64 bits of a ulong.
		/// </summary>
		private const int bitsPerWord = 64;
		/// <summary>
		/// Word k covers values 64k to 64k+63, so a collection holding only 200 still keeps four
		/// words.
		/// </summary>
		private readonly List<ulong> _contents = new List<ulong>();
		private struct IndexRecord
		{
			private readonly int _wordIndex;
			private readonly int _bitIndex;

			public IndexRecord(int wordIndex, int bitIndex)
			{
				_wordIndex = wordIndex;
				_bitIndex = bitIndex;
			}
			public int WordIndex { get { return _wordIndex; } }
			public int BitIndex { get { return _bitIndex; } }
		}

		public BitArrayIntegerCollection()
		{
			//Nothing needs to be done here; the default initializers set up the list
		}

		/// <summary>
		/// Duplicate values are skipped because Add just returns false for them; a negative value
		/// makes the constructor throw.
		/// </summary>
		public BitArrayIntegerCollection(IEnumerable<int> data)
		{
			foreach (int dat in data)
			{
				Add(dat);
			}
		}

		public IEnumerator<int> GetEnumerator()
		{
			IEnumerable<int> items;
			if (_contents.Any())
			{
				// Highest value the current words can hold: two words give 127.
				int top = _contents.Count * bitsPerWord - 1;
				// Lazy scan that calls Contains on every position, so its cost follows the number
				// of words rather than Count, and values come out in ascending order.
				items = Enumerable.Range(0, top + 1).Where(i => Contains(i));
			}
			else
			{
				items = Enumerable.Empty<int>();
			}
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Lets ICollection&lt;int&gt; callers use the bool Add and ignore its result.
		/// </summary>
		void ICollection<int>.Add(int item)
		{
			Add(item);
		}

		/// <summary>
		/// This method and every set operation or comparison below it throws; only Add, Remove,
		/// Contains, Clear, Count, CopyTo and enumeration are implemented.
		/// </summary>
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

		public bool Add(int item)
		{
			// Rejected here because division and remainder on a negative value would give a
			// negative word index.
			if (item < 0)
			{
				throw new ArgumentOutOfRangeException("Value must be non-negative");
			}

			IndexRecord index = Index(item);

			// Adding 130 to an empty collection appends three words, since 130 / 64 = 2.
			while (index.WordIndex >= _contents.Count)
			{
				_contents.Add(0);
			}

			ulong currVal = _contents[index.WordIndex];
			currVal = SetBit(currVal, index.BitIndex);

			// Compared before storing, so the result is true only when the bit was not set before.
			bool returnVal = _contents[index.WordIndex] != currVal;
			_contents[index.WordIndex] = currVal;

			return returnVal;
		}

		public void Clear()
		{
			_contents.Clear();
		}

		public bool Contains(int item)
		{
			if (item < 0)
			{
				return false;
			}

			IndexRecord index = Index(item);

			// Values past the allocated words are absent, and the list is not grown for a lookup.
			if (index.WordIndex >= _contents.Count)
			{
				return false;
			}

			return CheckBit(_contents[index.WordIndex], index.BitIndex);
		}

		public void CopyTo(int[] array, int arrayIndex)
		{
			//Argument checks
			if (array == null)
			{
				throw new ArgumentNullException("array");
			}

			if (arrayIndex < 0)
			{
				throw new ArgumentOutOfRangeException("arrayIndex", "Index cannot be less than 0");
			}

			// Count is computed by counting bits in every word. With 3 items and an array of
			// length 5, arrayIndex 2 fits but 3 throws.
			if (arrayIndex + Count > array.Length)
			{
				throw new ArgumentException("The number of elements in the source is greater than the available space");
			}

			//We have a list. Enumerate over the list, squirting items into the array until we've run out of room, or no more items
			foreach (int item in this)
			{
				array[arrayIndex] = item;
				arrayIndex++;
			}
		}

		public bool Remove(int item)
		{
			if (item < 0)
			{
				return false;
			}

			IndexRecord index = Index(item);

			if (index.WordIndex >= _contents.Count)
			{
				return false;
			}

			ulong oldVal = _contents[index.WordIndex];
			ulong currVal = UnsetBit(oldVal, index.BitIndex);
			// The word stays in the list even when it becomes zero.
			_contents[index.WordIndex] = currVal;

			return oldVal != currVal;
		}

		public int Count
		{
			get
			{
				// Recomputed on every call, with no cached total.
				return _contents.Sum(x => GetHammingWeight(x));
			}
		}

		private static int GetHammingWeight(UInt64 val)
		{
			// Counts bits in parallel, first per 2-bit pair and then per 4-bit group. For 0b1011
			// the first step gives pairs 01 and 10, which hold counts 1 and 2, and the next step
			// adds them to 3.
			val -= (val >> 1) & 0x5555555555555555UL;
			val = (val & 0x3333333333333333UL) + ((val >> 2) & 0x3333333333333333UL);

			unchecked
			{
				// Masks each byte to its own count, and multiplying by 0x0101… adds all byte
				// counts into the top byte, which >> 56 extracts. unchecked allows the multiply to
				// wrap.
				return (int)(unchecked(((val + (val >> 4)) & 0xF0F0F0F0F0F0F0FUL) * 0x101010101010101UL) >> 56);
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}


		private static IndexRecord Index(int item)
		{
			// Example: 130 maps to word 2, bit 2.
			return new IndexRecord(item / bitsPerWord, item % bitsPerWord);
		}

		private static bool CheckBit(ulong word, int bitIndex)
		{
			//Shift over to the right, then check if the low bit is set
			return ((word >> bitIndex) & 0x01UL) == 0x01;
		}

		private static ulong SetBit(ulong word, int bitIndex)
		{
			//Shift over a 1, then binary 'or' it with the current value
			return unchecked(word | (0x01UL << bitIndex));
		}

		private static ulong UnsetBit(ulong word, int bitIndex)
		{
			//Shift over a 1, then binary 'and' it with the current value after flipping the added bit (which clears it)
			return unchecked(word & ((0x01UL << bitIndex) ^ 0xFFFFFFFFFFFFFFFFUL));
		}
	}
}
