/*
 * Turns a CodeChunk, a sequence of 16-bit values, into a set of 48-bit shingles, each packing
 * three consecutive values, and uses the shingles two chunks share to align them.
 * CountCommonShingles and Union build the shared set. Dedupe then runs GetDupeChunks on each input
 * to find runs of positions whose shingle is shared, and Merge4 keeps the runs both sides have in
 * common. GetDiffChunks then splits both inputs recursively on the longest such run until the
 * pieces are small or share nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalsaRen.Analytics.NearDuplicate.Collections;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Index
{
    internal class IntShingler
    {
        /// <summary>
        /// The fewest 16-bit values a run of shared shingles needs to count as a duplicate chunk: 7
        /// consecutive matching positions give 3 + 6 = 9 values, so such a run is kept.
        /// </summary>
        private const int MinChunkSize = 9;
        private readonly Int64LinearProbeSet _shingles;

        public int Count => _shingles.Count;

        public IntShingler(CodeChunk chunk)
        {
            _shingles = Encode(chunk);
        }

        internal IntShingler(Int64LinearProbeSet aSet)
        {
            _shingles = aSet;
        }

        /// <summary>
        /// The first two values seed hs. Each later value shifts the window 16 bits left, masks it
        /// to 48 bits and ORs the new value in, so a chunk of length n gives n - 2 shingles before
        /// duplicates collapse, and none when n is 2 or less.
        /// </summary>
        internal static Int64LinearProbeSet Encode(CodeChunk aString)
        {
            var retval = new Int64LinearProbeSet(aString.Length);
            long hs = 0;
            if (aString.Length > 2)
            {
                hs = ((long)aString[0] << 16) | aString[1];
            }

            for (int i = 2; i < aString.Length; i++)
            {
                hs = ((hs << 16) & 0xffffffffffff) | aString[i];
                // A window of three zero values is stored with all 48 bits set, so no stored
                // shingle code is zero.
                if (hs == 0)
                {
                    hs = 0xffffffffffff;
                }

                retval.Add(hs);
            }

            return retval;
        }

        internal static int CountCommonShingles(IntShingler shingles1, IntShingler shingles2)
        {
            return shingles1._shingles.Count(shingle => shingles2._shingles.Contains(shingle));
        }

        /// <summary>
        /// The result holds only the shingles found in both inputs; commonShingleCount sizes the
        /// set up front and should match the count CountCommonShingles returns.
        /// </summary>
        public static IntShingler Union(IntShingler shingles1, IntShingler shingles2, int commonShingleCount)
        {
            var shingles = Int64LinearProbeSet.CreateForKnownSize(commonShingleCount);
            foreach (var shingle in shingles1._shingles)
            {
                if (shingles2._shingles.Contains(shingle))
                {
                    shingles.Add(shingle);
                }
            }

            return new IntShingler(shingles);
        }

        /// <summary>
        /// Both outputs are null when the inputs share no duplicate chunk; otherwise the two lists
        /// have equal length, and the entries at the same index correspond.
        /// </summary>
        public static void Dedupe(CodeChunk str1, CodeChunk str2, IntShingler interSec,
            out List<CodeChunk> str1Chunks, out List<CodeChunk> str2Chunks)
        {
            var dupeChunks1 = GetDupeChunks(str1, interSec);
            var dupeChunks2 = GetDupeChunks(str2, interSec);

            // Get minimum set of LCSs to ensure context is retained.
            var dupeChunks = Merge4(dupeChunks1, dupeChunks2);
            if (dupeChunks.Count == 0)
            {
                str1Chunks = null;
                str2Chunks = null;
                return;
            }

            // Sorted longest first, so LongestCommonSubstring, which takes the first match, picks
            // the longest shared run.
            var orderedLcsList = dupeChunks.OrderByDescending(s => s.Length).ToList();

            // Find and extract all common substrings and find all diff substring pairs
            GetDiffChunks(str1, str2, orderedLcsList,
                out str1Chunks, out str2Chunks);
        }

        private static List<CodeChunk> GetDupeChunks(CodeChunk aString, IntShingler interSec)
        {
            var retval = new List<CodeChunk>();
            var chunk = new List<ushort>();
            long hs = 0;
            var i = 0;

            // An input shorter than three values has no full window and yields no chunks.
            if (aString.Length < 3)
            {
                return retval;
            }

            while (i < 2)
            {
                hs = ((hs << 16) | aString[i]) & 0xffffffffffff;
                i++;
            }

            for (; i < aString.Length - 2; i++)
            {
                hs = ((hs << 16) | aString[i]) & 0xffffffffffff;

                // The first shared shingle of a run adds all three window values; each further one
                // adds only its newest value, so the chunk rebuilds the contiguous run. A shingle
                // that is not shared ends the run, which is kept only if it has reached
                // MinChunkSize.
                if (interSec.Contains(hs))
                {
                    if (chunk.Count == 0)
                    {
                        chunk.Add((ushort)((hs & 0xffff00000000) >> 32));
                        chunk.Add((ushort)((hs & 0xffff0000) >> 16));
                        chunk.Add((ushort)(hs & 0xffff));
                    }
                    else
                    {
                        chunk.Add((ushort)(hs & 0xffff));
                    }
                }
                else
                {
                    if (chunk.Count >= MinChunkSize)
                    {
                        retval.Add(new CodeChunk(chunk));
                    }

                    chunk.Clear();
                }
            }

            // Flushes a run that is still open when the loop ends.
            if (chunk.Count >= MinChunkSize)
            {
                retval.Add(new CodeChunk(chunk));
            }

            return retval;
        }

        public bool Contains(long shingleCode)
        {
            return _shingles.Contains(shingleCode);
        }

        private static void GetDiffChunks(CodeChunk str1, CodeChunk str2,
            List<CodeChunk> sortedSubstrings, out List<CodeChunk> str1Chunks, out List<CodeChunk> str2Chunks)
        {
            // A pair whose combined length is 50 or less is returned whole.
            if (str1.Length + str2.Length <= 50)
            {
                str1Chunks = new List<CodeChunk> {str1};
                str2Chunks = new List<CodeChunk> {str2};
                return;
            }

            var substring = LongestCommonSubstring(str1, str2, sortedSubstrings);

            if (substring == null || substring.Length == 0)
            {
                str1Chunks = new List<CodeChunk> {str1};
                str2Chunks = new List<CodeChunk> {str2};
                return;
            }

            var chunks1 = str1.Split(substring, true);
            var chunks2 = str2.Split(substring, true);

            // If the inputs split into different numbers of pieces, or str1 did not split at all,
            // this run cannot align them. It is removed from the list, which every recursive call
            // shares, so no later call tries it again, and the next-longest run is tried.
            if (chunks1.Length != chunks2.Length || (chunks1.Length == 1 && chunks1[0].Length == str1.Length))
            {
                sortedSubstrings.Remove(substring);
                GetDiffChunks(str1, str2, sortedSubstrings, out str1Chunks, out str2Chunks);
                return;
            }

            var tempStr1Chunks = new List<CodeChunk>();
            var tempStr2Chunks = new List<CodeChunk>();

            // Each pair of pieces is processed recursively and the results are appended in order,
            // so both lists keep equal length and matching order.
            for (var i = 0; i < chunks1.Length; i++)
            {
                List<CodeChunk> subStr1Chunks, subStr2Chunks;
                GetDiffChunks(chunks1[i], chunks2[i], sortedSubstrings, out subStr1Chunks, out subStr2Chunks);
                tempStr1Chunks.AddRange(subStr1Chunks);
                tempStr2Chunks.AddRange(subStr2Chunks);
            }

            str1Chunks = tempStr1Chunks;
            str2Chunks = tempStr2Chunks;
        }

        private static CodeChunk LongestCommonSubstring(CodeChunk str1, CodeChunk str2,
            IEnumerable<CodeChunk> substrings)
        {
            CodeChunk shortChunk;
            CodeChunk longChunk;

            if (str1.Length > str2.Length)
            {
                shortChunk = str2;
                longChunk = str1;
            }
            else
            {
                shortChunk = str1;
                longChunk = str2;
            }

            // Returns the first run, in the given order, that both chunks contain, or null if none
            // does; the shorter chunk is tested first, and && skips the longer one when that test
            // fails.
            return substrings.FirstOrDefault(substring => shortChunk.Contains(substring) && longChunk.Contains(substring));
        }

        /// <summary>
        /// Prefers the runs of set1 that lie inside some run of set2, then the reverse, and falls
        /// back to cutting runs into pieces only when both are empty; the HashSet drops runs that
        /// are equal under CodeChunk's equality.
        /// </summary>
        private static HashSet<CodeChunk> Merge4(List<CodeChunk> set1, List<CodeChunk> set2)
        {
            var retval = new HashSet<CodeChunk>(set1.Where(x => set2.Any(y => y.Contains(x))));
            if (retval.Count == 0)
            {
                retval = new HashSet<CodeChunk>(set2.Where(x => set1.Any(y => y.Contains(x))));
            }

            if (retval.Count == 0)
            {
                retval = Merge4Fallback(set1, set2);
            }

            return retval;
        }

        /// <summary>
        /// Cuts set1's runs of length 10 or more into pieces of maxLength / 2, then / 3, / 4 and so
        /// on, and returns the pieces of the first length that appear inside a long enough run of
        /// set2. With maxLength 45 the lengths tried are 22, 15 and 11; when maxLength is below 20,
        /// no length reaches 10 and the result is empty.
        /// </summary>
        private static HashSet<CodeChunk> Merge4Fallback(List<CodeChunk> set1, IEnumerable<CodeChunk> set2)
        {
            var decoySubstrings = set1.Where(x => x.Length >= 10).Distinct().ToArray();
            var substrings = new HashSet<CodeChunk>();
            int denominator = 2;
            // An empty set1 gives a maxLength of 0.
            int maxLength = set1.Select(x => x.Length).DefaultIfEmpty(0).Max();
            int substringLength = maxLength / denominator;
            var targets = set2.OrderByDescending(x => x.Length).ToArray();

            while (substringLength >= 10)
            {
                substrings.Clear();
                int length = substringLength;
                foreach (var decoy in decoySubstrings.Where(x => x.Length >= length))
                {
                    // Pieces start at 0, L, 2L and so on while the start is below decoy.Length -
                    // L, so a piece ending exactly at the decoy's end is not taken: with length 40
                    // and L = 20, only the piece at 0 is produced.
                    for (int n = 0; n < decoy.Length - substringLength; n += substringLength)
                    {
                        substrings.Add(new CodeChunk(decoy, n, substringLength));
                    }
                }

                var bigEnoughTargets = targets.Where(x => x.Length >= length);
                var hits = new HashSet<CodeChunk>(substrings.Where(substring =>
                    bigEnoughTargets.Any(x => x.Contains(substring))));

                if (hits.Count > 0)
                {
                    return hits;
                }

                denominator++;
                substringLength = maxLength / denominator;
            }

            return new HashSet<CodeChunk>();
        }
    }
}
