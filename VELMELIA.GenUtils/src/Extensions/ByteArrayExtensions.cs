/*
 * Extension helpers for byte arrays: a null-or-empty test, a search that returns every start index
 * where a byte sequence occurs, and Base64 or hex text forms that turn null into an empty string.
 * Locate first rejects inputs that can never match, then tests each position with IsMatch, so
 * overlapping hits are all reported.
 */
using System;
using System.Collections.Generic;

namespace VELMELIA.GenUtils.Extensions
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Shared zero-length result that Locate returns for every no-match case, so callers get an
        /// empty array rather than null.
        /// </summary>
        private static readonly int[] Empty = new int[0];

        public static bool IsNullOrEmpty(this byte[] bytes)
        {
            if (bytes == null) return true;
            return bytes.Length == 0;
        }

        public static int[] Locate(this byte[] self, byte[] candidate)
        {
            if (IsEmptyLocate(self, candidate))
                return Empty;

            var list = new List<int>();

            for (var i = 0; i < self.Length; i++)
            {
                if (!IsMatch(self, i, candidate))
                    continue;

                list.Add(i);
            }

            // Example: searching {1,1,1} for {1,1} matches at 0 and 1, giving {0,1}; position 2
            // fails the length check in IsMatch.
            return list.Count == 0 ? Empty : list.ToArray();
        }

        public static string ToBase64String(this byte[] bytes) => bytes != null ? Convert.ToBase64String(bytes) : string.Empty;

        public static string ToHexString(this byte[] bytes)
        {
            // BitConverter yields text such as "0A-FF"; removing the dashes gives "0AFF", in upper
            // case with two characters per byte.
            return bytes == null ? string.Empty : BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        private static bool IsEmptyLocate(byte[] array, byte[] candidate)
        {
            return array == null
                   || candidate == null
                   || array.Length == 0
                   || candidate.Length == 0
                   || candidate.Length > array.Length;
        }

        private static bool IsMatch(byte[] array, int position, byte[] candidate)
        {
            // Keeps the comparison from reading past the end when fewer bytes than the candidate
            // remain.
            if (candidate.Length > array.Length - position)
                return false;

            for (var i = 0; i < candidate.Length; i++)
            {
                if (array[position + i] != candidate[i])
                    return false;
            }
            return true;
        }
    }
}
