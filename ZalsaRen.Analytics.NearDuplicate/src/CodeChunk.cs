/*
 * Represents a sequence of ushort codes that can be searched and split, where slices are views
 * sharing one backing array through an offset and a length. IndexOf handles an equal-length
 * pattern by sequence comparison and a shorter one with a Boyer-Moore style scan. That scan uses a
 * skip table built from the pattern chunk and cached on it. Split and the start-offset IndexOf use
 * a plain scan instead. Equality and hashing are element-wise over the visible window, so views
 * over different arrays with the same values compare equal.
 */
namespace ZalsaRen.Analytics.NearDuplicate
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    internal class CodeChunk : IEnumerable<ushort>, IEquatable<CodeChunk> {
        private ushort[] _chunk;
        /// <summary>
        /// Held weakly so the cached skip table for this chunk as a search pattern can be reclaimed
        /// under memory pressure and rebuilt valmenix.
        /// </summary>
        private readonly WeakReference _skipTable = new WeakReference(null);
        /// <summary>
        /// Start of this chunk's window in _chunk: zero for chunks built from data, and the sum of
        /// nested starts for slices.
        /// </summary>
        private int _offset;
        private int _length;

        /// <summary>
        /// Indexes are relative to the window; adding the offset lets a slice read the shared array
        /// at the right place.
        /// </summary>
        public ushort this[int i] { get { return _chunk[i + _offset]; } }

        public int Length { get { return _length; } }

        /// <summary>
        /// Copies the input, so later changes to the caller's array do not affect this chunk.
        /// </summary>
        public CodeChunk(ushort[] data) {
            _chunk = new ushort[data.Length];
            Array.Copy(data, _chunk, data.Length);
            _length = _chunk.Length;
        }

        public CodeChunk(List<ushort> data) {
            _chunk = data.ToArray();
            _length = _chunk.Length;
        }

        /// <summary>
        /// Creates a view without copying: it reuses source's array and adds start to source's own
        /// offset, so a slice at 2 of a slice at 3 reads from position 5 of the shared array.
        /// </summary>
        public CodeChunk(CodeChunk source, int start, int length) {
            _chunk = source._chunk;
            _offset = source._offset + start;
            _length = length;
        }

        /// <summary>
        /// Returns the first position of aChunk or -1. A longer pattern cannot match, an
        /// equal-length one can only match at 0, and a shorter one goes to the Boyer-Moore scan.
        /// </summary>
        public int IndexOf(CodeChunk aChunk) {
            if (aChunk.Length > Length)
                return -1;
            if (aChunk.Length == Length) {
                if (!this.SequenceEqual(aChunk))
                    return -1;
                return 0;
            }
            
            return IndexOfBoyerMoore(aChunk);
        }

        /// <summary>
        /// Left-to-right scan from start, testing each position up to the last one where the
        /// pattern still fits; the result is an index within this chunk, which is what Split needs.
        /// </summary>
        public int IndexOf(CodeChunk aChunk, int start) {
            if (Length - start < aChunk.Length)
                return -1;
            for (var i = start; i <= Length - aChunk.Length; i++) {
                var isMatch = true;
                for (var j = 0; j < aChunk.Length; j++) {
                    if (aChunk[j] != this[i+j]) {
                        isMatch = false;
                        break;
                    }
                }
                if (isMatch)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Compares the pattern from its last element backwards at each alignment. On a mismatch at
        /// text value c after j matches, it shifts by c's skip-table distance, or the full pattern
        /// length if c is absent, minus j, with a minimum of 1. A pass with no mismatch leaves
        /// shift at 0, which means a match at i; an empty pattern therefore returns 0.
        /// </summary>
        public int IndexOfBoyerMoore(CodeChunk aChunk) {
            var skipTable = aChunk.GetSkipTable();

            var i = 0;
            while (i + aChunk.Length <= Length) {
                var shift = 0;
                for (var j = 0; j < aChunk.Length; j++) {
                    var c = this[i + aChunk.Length - (j + 1)];
                    if (c != aChunk[aChunk.Length - (j + 1)]) {
                        if (skipTable.ContainsKey(c)) {
                            shift = skipTable[c];
                        } else {
                            shift = aChunk.Length;
                        }
                        shift -= j;
                        if (shift <= 0)
                            shift = 1;
                        i += shift;
                        break;
                    }
                }
                if (shift == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the skip table for this chunk as a pattern, rebuilding it if the weak reference
        /// was cleared; threads racing here may each build an identical table.
        /// </summary>
        Dictionary<ushort, int> GetSkipTable() {
            var skipTable = _skipTable.Target as Dictionary<ushort, int>;
            if (skipTable == null) {
                skipTable = CalculateSkipTable(this);
                _skipTable.Target = skipTable;
            }
            return skipTable;
        }

        /// <summary>
        /// Maps each value except the last element to its distance from the last position, keeping
        /// the rightmost occurrence because the loop runs right to left and skips values already
        /// added. For [5,7,5,9] it gives {5:1, 7:2}; 9 appears only last, so the search shifts by
        /// the full length for it.
        /// </summary>
        static Dictionary<ushort, int> CalculateSkipTable(CodeChunk aChunk) {
            Dictionary<ushort, int> skipTable = new Dictionary<ushort, int>(aChunk.Length / 2);
            for (var i = aChunk.Length-2; i >= 0; i--) {
                if (skipTable.ContainsKey(aChunk[i]))
                    continue;
                skipTable.Add(aChunk[i], aChunk.Length - i - 1);
            }
            return skipTable;
        }

        public bool Contains(CodeChunk aChunk) {
            return IndexOf(aChunk) >= 0;
        }

        public CodeChunk[] Split(CodeChunk aChunk) {
            return Split(aChunk, false);
		}

        /// <summary>
        /// Cuts at each non-overlapping occurrence of aChunk, returning slices that share this
        /// chunk's array. A leading separator gives an empty first slice unless RemoveEmptyEntries
        /// is set, while a trailing separator adds no empty slice. An empty separator returns the
        /// whole remainder as one slice, and an empty chunk returns an empty array. For example,
        /// [1,0,2,0] split by [0] gives [1] and [2].
        /// </summary>
        public CodeChunk[] Split(CodeChunk aChunk, bool RemoveEmptyEntries) {
            var splitSection = new List<CodeChunk>();
            var start = 0;
            while (start < Length) {
                var index = IndexOf(aChunk, start);
                if (index >= 0 && aChunk.Length > 0) {
                    var newChunk = new CodeChunk(this, start, index - start);
                    if (!RemoveEmptyEntries || newChunk.Length > 0)
                        splitSection.Add(newChunk);
                    start = index + aChunk.Length;
                } else {
                    splitSection.Add(new CodeChunk(this, start, Length - start));
                    start = Length;
                }
            }
            return splitSection.ToArray();
        }

		/// <summary>
		/// XORs even-position values into the low 16 bits and odd-position values into the high 16
		/// bits, so [1,2] hashes to 1 ^ (2 &lt;&lt; 16) = 131073; only window values are read,
		/// matching Equals.
		/// </summary>
		public override int GetHashCode() {
    	    int result = 0;

        	for(int i = 0; i < Length; i++) {
       		    switch(i % 2) {
       		        case 0:
       		            result ^= this[i];
       		            break;
       		        case 1:
        	            result ^= this[i] << 16;
        	            break;
                }
                    
        	}

    	    return result;
	    }

        /// <summary>
        /// Non-generic enumeration uses CodeChunkEnumerator, while typed enumeration and LINQ calls
        /// such as SequenceEqual use the iterator below.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() {
            return new CodeChunkEnumerator(this);
        }

        public IEnumerator<ushort> GetEnumerator() {
            for (int i = 0; i < Length; i++) {
                yield return this[i];
            }
        }

        /// <summary>
        /// Compares the windows element by element, so copies and slices with the same values are
        /// equal whatever their backing array or offset.
        /// </summary>
        public bool Equals(CodeChunk aCode) {
            if (aCode == null)
                return false;
            if (ReferenceEquals(this, aCode))
                return true;
            if (Length != aCode.Length)
                return false;
            for (var i = 0; i < Length; i++) {
                if (this[i] != aCode[i])
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) {
            return (obj is CodeChunk) && Equals((CodeChunk) obj);
        }

        /// <summary>
        /// A null left side is handled here because c1.Equals would throw on it; a null right side
        /// is handled inside Equals.
        /// </summary>
        public static bool operator ==(CodeChunk c1, CodeChunk c2) {
            if (ReferenceEquals(c1, null)) {
                if (ReferenceEquals(c2, null)) {
                    return true;
                }
                return false;
            }
            return c1.Equals(c2);
        }

        public static bool operator !=(CodeChunk c1, CodeChunk c2) {
            return !(c1 == c2);
        }
    }

    /// <summary>
    /// Forward-only cursor that starts before the first element; Current throws unless MoveNext has
    /// placed it on a valid position.
    /// </summary>
    internal class CodeChunkEnumerator : IEnumerator {
        private CodeChunk _chunk;

        public CodeChunkEnumerator(CodeChunk aChunk) {
            _chunk = aChunk;
            Reset();
        }

        private int cursor;

        public object Current {
            get {
                if (cursor < 0)
                    throw new InvalidOperationException("Cursor is position before the beginning of the chunk");
                if (cursor >= _chunk.Length)
                    throw new InvalidOperationException("Cursor is past the end of the chunk");
                return _chunk[cursor];
            }
        }
        public void Reset() {
            cursor = -1;
        }
        public bool MoveNext() {
            cursor++;
            return cursor >= 0 && cursor < _chunk.Length;
        }
    
    }

}
