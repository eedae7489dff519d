/*
 * Byte-array helpers for stripping quoted-printable soft line breaks. Replace copies input into a
 * new array, swapping each non-overlapping match of pattern for replacement.
 * RemoveQuotedPrintableSoftReturns uses it to delete "=" followed by CRLF, then "=" followed by a
 * lone LF.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxvaroMimeStoreExpander
{
    public static class CustomExtensions
    {
        public static byte[] RemoveQuotedPrintableSoftReturns(this byte[] input)
        {
            return input.Replace(new byte[]{0x3D, 0x0D, 0x0A}, new byte[0]).Replace(new byte[]{0x3D, 0x0A}, new byte[0]);
        }
        
        public static byte[] Replace(this byte[] input, byte[] pattern, byte[] replacement)
        {
            // An empty pattern returns the same array, not a copy.
            if (pattern.Length == 0)
                return input;

            var result = new List<byte>();
            var i = 0;

            while (i <= input.Length - pattern.Length)
            {
                var matched = true;

                for (var j = 0; j < pattern.Length; j++)
                {
                    if (input[i + j] != pattern[j])
                    {
                        matched = false;
                        break;
                    }
                }

                if (matched)
                {
                    if (replacement.Length != 0)
                        result.AddRange(replacement);
                    // Together with the i++ below, this jumps past the whole match, so a 3-byte
                    // match at index 5 resumes the scan at 8.
                    i += pattern.Length - 1;
                }
                else
                {
                    result.Add(input[i]);
                }

                i++;
            }

            // The last bytes, fewer than the pattern's length, cannot match and are copied as they
            // are.
            while (i < input.Length)
            {
                result.Add(input[i]);
                i ++;
            }

            return result.ToArray();
        }
    }
}
