using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IXVARO.Analytics.Common.DataStructures
{
	/// <summary>
	/// Stores the set as sorted, non-overlapping, non-adjacent inclusive ranges; 1, 2, 3 and 7
	/// become [1, 3] and [7, 7].
	/// </summary>
	public class DenseIntegerCollection : ISet<int>
	{
		/// <summary>
		/// Start and End are both inclusive; a single value has Start equal to End.
		/// </summary>
		private struct Range
		{
			internal readonly int Start;
			internal readonly int End;

			public Range(int start, int end)
			{
				Start = start;
				End = end;
			}

			public int Count
			{
				get
				{
					// [4, 6] holds 3 values.
					return End - Start + 1;
				}
			}

			public IEnumerable<int> Enumerate()
			{
				for (int i = Start; i <= End; i++)
				{
					yield return i;
				}
			}

			public override string ToString()
			{
				return "[" + Start + ", " + End + "]";
			}
		}

		private readonly List<Range> _contents = new List<Range>();

		public DenseIntegerCollection()
		{

		}

		/// <summary>
		/// Creates a new instance of <see cref="DenseIntegerCollection"/>, whose contents are initialized from the values in <paramref name="contents"/>.
		/// </summary>
		/// <param name="contents">The contents to initialize this instance with</param>
		public DenseIntegerCollection(IEnumerable<int> contents)
		{
			//Note: we're doing the simple thing here of just pounding all of these values directly into our collection.
			foreach (int item in contents)
			{
				this.Add(item);
			}
		}

		#region Enumeration Functions

		public IEnumerator<int> GetEnumerator()
		{
			return EnumerateContents().GetEnumerator();
		}

		private IEnumerable<int> EnumerateContents()
		{
			// Ranges are kept sorted, so values come out in ascending order.
			return _contents.SelectMany(range => range.Enumerate(), (range, item) => item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		void ICollection<int>.Add(int item)
		{
			this.Add(item);
		}

		#endregion

		#region Set Manipulators

		public void UnionWith(IEnumerable<int> other)
		{
			foreach (int item in other)
			{
				Add(item);
			}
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

		#endregion

		#region Set Comparators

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

		#endregion

		#region Standard Collection Functions

		/// <summary>
		/// Linear scan over the ranges; every branch must keep the list sorted and keep adjacent
		/// ranges merged.
		/// </summary>
		public bool Add(int item)
		{
			int x = 0;
			for (; x < _contents.Count; x++)
			{
				Range currRange = _contents[x];

				//We've passed the point where we'd be able to add this item to any of the ranges; there's no way the value will be included
				//This can be a simple comparison since the list is always kept in sorted order
				if (item < currRange.Start)
				{

					// Extends the range downward, then merges with the range before if they now
					// touch: with [1, 3] and [5, 8], adding 4 gives [1, 8].
					if (item == currRange.Start - 1)
					{
						//We're one lower than the current item's start; we can adjust the item, insert, and merge as necessary
						_contents[x] = new Range(currRange.Start - 1, currRange.End);
						// Gaps are at least one value, so a merge can only happen with the
						// neighbouring range on the side that grew.
						TryMergeRanges(x - 1, x);
						return true;
					}
					else
					{
						//Since we're basically sorting the contents as we build, we'll just break out once we hit this point. If
						//we didn't break out, I3 would be placed after I2 and create invalid data as this is a List
						break;
					}
				}

				//We're inside the range, with nothing to do; the item is already included in the grouping
				if (item <= currRange.End)
				{
					return false;
				}

				//Do the same checks on the other side; if it's inside the range, we return immediately; then we check edge conditions
				//to see if we can 'merge' the change in
				if (item == currRange.End + 1)
				{
					// Extending [1, 3] with 4 gives [1, 4], which merges with a following [5, 8].
					_contents[x] = new Range(currRange.Start, currRange.End + 1);
					TryMergeRanges(x, x + 1);
					return true;
				}
			}

			//If we haven't hit the inserted condition, we have to bite the bullet and do the work of looking through
			//the list in whole and making a legit insert; it could be in the middle
			if (x < _contents.Count)
			{
				//We need to insert. This guarantees the entire collection remains sorted
				//This is one of a couple of slowish points in the code; trying to remember if List<T> will do a memory block shift, or possibly a memory
				//move.
				_contents.Insert(x, new Range(item, item));
			}
			else
			{
				//Append the new values to the end of the list; don't do any kind of memory shuffling. This makes large inserts cheaper because
				//the inserts get sequential to each other, which is important when trying to keep track of big data sets.
				_contents.Add(new Range(item, item));
			}

			return true;
		}

		//Attempt to merge the ranges at the insertion point
		private void TryMergeRanges(int lowerIndex, int upperIndex)
		{
			//At least attempt to make sure this is safe; the optimizer will pump this up for us anyway.
			if (lowerIndex < 0 || upperIndex >= _contents.Count)
			{
				return;
			}

			//Make sure the ranges are adjacent to one another, then just merge them together if they are and remove the union of the two ranges
			Range lowerRange = _contents[lowerIndex];
			Range upperRange = _contents[upperIndex];

			// Only joins ranges that touch exactly; [1, 4] and [5, 8] become [1, 8].
			if (lowerRange.End == upperRange.Start - 1)
			{
				_contents[lowerIndex] = new Range(lowerRange.Start, upperRange.End);
				_contents.RemoveAt(upperIndex);
			}
		}

		public void Clear()
		{
			_contents.Clear();
		}

		public bool Contains(int item)
		{
			// Scans all ranges rather than using the sorted order.
			return _contents.Any(x => x.Start <= item && x.End >= item);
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
			get
			{
				// Uses Range.Count, the inclusive width, per range.
				return _contents.Sum(x => x.Count);
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		#endregion
	}
}
