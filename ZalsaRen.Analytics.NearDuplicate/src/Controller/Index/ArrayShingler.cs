/*
 * Keeps one chunk's shingles as an ascending array of 64-bit values so two chunks can be compared
 * by merge-style walks. The constructor encodes the chunk through IntShingler.Encode and sorts the
 * resulting set, and both walks below depend on that ascending order. CountCommonShingles measures
 * the overlap, and Union gathers the shared values into a new IntShingler, sizing its set from a
 * count the caller passes in, such as the one CountCommonShingles returns.
 */
using System.Linq;
using ZalsaRen.Analytics.NearDuplicate.Collections;

namespace ZalsaRen.Analytics.NearDuplicate.Controller.Index
{
    class ArrayShingler
    {
        private readonly long[] _shingles;

        public ArrayShingler(CodeChunk chunk)
        {
            Int64LinearProbeSet set = IntShingler.Encode(chunk);

            _shingles = set.OrderBy(x=> x).ToArray();
        }

        public int Count
        {
            get { return _shingles.Length; }
        }

        public static int CountCommonShingles(ArrayShingler shingles1, ArrayShingler shingles2)
        {
            return CountCommonShingles(shingles1._shingles, shingles2._shingles);
        }

        private static int CountCommonShingles(long[] shingles1, long[] shingles2)
        {
            int i = 0;
            int j = 0;
            int result = 0;
            int len1 = shingles1.Length;
            int len2 = shingles2.Length;

            // Both arrays must hold at least one value, because index 0 of each is read before any
            // length check. Example: [1,3,5] and [3,4,5] step past 1, match 3, skip 4, match 5 and
            // return 2.
            while (true)
            {
                if (shingles1[i] < shingles2[j])
                {
                    i++;
                    if (i == len1)
                        break;

                    continue;
                }
                if (shingles1[i] > shingles2[j])
                {
                    j++;
                    if (j == len2)
                        break;

                    continue;
                }

                result++;
                i++;
                j++;

                if (i == len1 || j == len2)
                    break;
            }

            return result;
        }

        public static IntShingler Union(ArrayShingler shingles1, ArrayShingler shingles2, int commonShingleCount)
        {
            return Union(shingles1._shingles, shingles2._shingles, commonShingleCount);
        }

        private static IntShingler Union(long[] shingles1, long[] shingles2, int commonShingleCount)
        {
            Int64LinearProbeSet set = Int64LinearProbeSet.CreateForKnownSize(commonShingleCount);

            int i = 0, j = 0;
            int len1 = shingles1.Length, len2 = shingles2.Length;

            // Only values present in both arrays are added, and the walk stops as soon as either
            // array runs out, so an empty input gives an empty set.
            while (i < len1 && j < len2)
            {
                if (shingles1[i] < shingles2[j])
                {
                    i++;
                    continue;
                }
                if (shingles1[i] > shingles2[j])
                {
                    j++;
                    continue;
                }
                set.Add(shingles1[i]);
                i++;
                j++;
            }
            return new IntShingler(set);
        }
    }
}
