using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace ZalsaRen.Analytics.NearDuplicate
{
    /// <summary>
    /// Represents a collection of hash codes for a given Document
    /// </summary>
    public class TCode : IEquatable<TCode>
    {
        /// <summary>
        /// The Tcode Version string used to generate new Tcodes.
        /// </summary>
        private const string CurrentTCodeVersion = "1.0";

        private readonly int _id;
        private readonly int _characterCount;
        private readonly ushort[] _code;

        /// <summary>
        /// The Unique ID of this collection.
        /// </summary>
        public int Id { get { return _id; } }

        /// <summary>
        /// The number of characters represented by this collection of hash codes.
        /// </summary>
        public int CharacterCount { get { return _characterCount; } }

        /// <summary>
        /// The actual set of tcodes.
        /// </summary>
        public ushort[] Code { get { return _code; } }

        /// <summary>
        /// The number of hash codes in this collection.
        /// </summary>
        public int Length { get { return _code.Length; } }

        /// <summary>
        /// Converts a byte-array to a ushort-array
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ushort[] ByteCodeToUshortCode(byte[] data)
        {
            if (data == null) return new ushort[0];
            // An odd byte count throws, because every code takes exactly two bytes.
            if (data.Length % 2 != 0) throw new InvalidOperationException("Byte count does not divide easily into ushort");
            ushort[] outData = new ushort[data.Length / 2];
            for (int i = 0; i < outData.Length; i++)
            {
                // Reads in machine byte order, the same order UshortCodeToByteCode writes, so the
                // round trip gives the same values.
                outData[i] = BitConverter.ToUInt16(data, 2 * i);
            }
            return outData;
        }

        /// <summary>
        /// Converts a ushort-array to a byte-array.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static byte[] UshortCodeToByteCode(ushort[] code)
        {
            if (code == null) return new byte[0];
            byte[] outcode = new byte[code.Length * 2];
            for (int i = 0; i < code.Length; i++)
            {
                Array.Copy(BitConverter.GetBytes(code[i]), 0, outcode, i * 2, 2);
            }
            return outcode;
        }

        /// <summary>
        /// Create a new TCode collection using the id, character count and hashcodes supplied.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="characterCount"></param>
        /// <param name="code"></param>
        public TCode(int id, int characterCount, byte[] code)
            : this(id, characterCount, ByteCodeToUshortCode(code))
        {
        }

        /// <summary>
        /// Create a new TCode collection using the id, character count and hashcodes supplied.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="characterCount"></param>
        /// <param name="code"></param>
        public TCode(int id, int characterCount, ushort[] code)
        {
            // Null becomes an empty code, so Length and GetHashCode never see null. A passed array
            // is kept, not copied.
            if (code == null) code = new ushort[0];
            _id = id;
            _characterCount = characterCount;
            _code = code;
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public bool Equals(TCode other)
        {
            if (other == null) { return false; }

            if (ReferenceEquals(this, other)) { return true; }

            // Id takes no part in equality.
            return CharacterCount == other.CharacterCount && Code.SequenceEqual(other.Code);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public override bool Equals(object obj) { TCode other = obj as TCode; return other != null && Equals(other); }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator ==(TCode c1, TCode c2)
        {
            if (ReferenceEquals(c1, null))
            {
                return ReferenceEquals(c2, null);
            }

            return c1.Equals(c2);
        }

        /// <summary>
        /// Equality tests based on value.
        /// </summary>
        public static bool operator !=(TCode c1, TCode c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Returns a 32-bit hashcode based on the first two hash codes of this TCode.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            if (Code.Length > 1)
                return Code[0] << 16 | Code[1];
            else if (Code.Length == 1)
                return Code[0];
            else
                return 0;
        }

        /// <summary>
        /// Creates and returns a TCode using the current version of the tcode generator.
        /// </summary>
        /// <param name="documentText"></param>
        /// <returns></returns>
        public static TCode GenerateTCode(string documentText)
        {
            return TCode.GenerateTCode(documentText, CurrentTCodeVersion);
        }

        /// <summary>
        /// Creates and returns a TCode using a specified version of the tcode generator algorithm.
        /// </summary>
        internal static TCode GenerateTCode(string documentText, string TCodeVersion)
        {
            return TCode.GenerateTCode(new StringReader(documentText), TCodeVersion);
        }

        /// <summary>
        /// Creates and returns a TCode using a specified version of the tcode generator algorithm.
        /// </summary>
        internal static TCode GenerateTCode(TextReader reader, string TCodeVersion)
        {
            // Only version "1.0" is known; any other version throws instead of quietly giving
            // codes from a different algorithm.
            switch (TCodeVersion)
            {
                case CurrentTCodeVersion:
                    return GenerateTCode1(reader);
                default:
                    throw new InvalidOperationException("Unrecognized TCode version");
            }
        }

        /// <summary>
        /// Creates and returns a TCode using a version 1 of the tcode generator algorithm.
        /// </summary>
        private static TCode GenerateTCode1(TextReader reader)
        {
            string charCount = null;
            var tcode = new List<ushort>();
            foreach (var word in EnumerateWords(reader))
            {
                // Skips stop words and tokens with no letter or digit. Because the character count
                // token is made of digits, it always reaches the list as the last item.
                if (string.IsNullOrEmpty(word) || StopWords.Contains(word) || !wordContainsText(word)) { continue; }

                // Hashes are ushorts when stored
                var hash = Hash16Jenkins(word);

                tcode.Add(hash);
                // Keeps the latest token; after the loop it holds the count that EnumerateWords
                // yields last.
                charCount = word;
            }
            // Removes the hash of the count token. The count is always yielded, so the list is
            // never empty here, even for empty text.
            tcode.RemoveAt(tcode.Count - 1); // last one is character count
            return new TCode(-1, int.Parse(charCount, System.Globalization.CultureInfo.InvariantCulture), tcode.ToArray());
        }

        /// <summary>
        /// A string contains text iff it contains a unicode letter (\p{L}) or decimal digit (\p{Nd}).
        /// </summary>
        /// <remarks>
        /// Though Microsoft documentation is unclear, as it states many of their "character" functions are
        /// actually "code point" functions, it actually handles low- and high-surrogate characters
        /// correctly as part of \p{L} and \p{Nd}, placing low surrogates in a non-standard category of
        /// (not whitespace and other) that to this method looks like letter but lacks high surrogate
        /// partner.
        /// </remarks>
        private static bool wordContainsText(string aWord)
        {
            for (int i = 0; i < aWord.Length; i++)
            {
                if (Char.IsLetterOrDigit(aWord, i))
                {
                    return true;
                }
                // Steps past the low half of a surrogate pair, so the pair is checked once as a
                // single code point.
                if (Char.IsSurrogatePair(aWord, i))
                {
                    i++;
                }
            }
            return false;
        }

        private static IEnumerable<string> EnumerateWords(TextReader reader)
        {
            string line;
            int charCount = 0;
            while ((line = reader.ReadLine()) != null)
            {
                // Lowercased before splitting, so every token is lowercase. StopWords holds
                // uppercase strings and compares ignoring case, so they still match.
                line = line.ToLowerInvariant();
                // The count is taken before splitting, so punctuation and whitespace inside a line
                // count; line breaks do not.
                charCount += line.Length;
                var words = WordSplitRegex.Split(line);
                foreach (string word in words)
                {
                    if (string.IsNullOrWhiteSpace(word))
                        continue;
                    else
                        yield return word;
                }
            }
            // Yielded as one final token so GenerateTCode1 gets the count through the same stream
            // as the words.
            yield return charCount.ToString();
        }

        private static uint Hash32Jenkins(byte[] data)
        {
            uint a, b, c;
            a = b = 0x9e3779b9; // the golden ratio; an arbitrary value.
            c = 0;

            int position;
            // Takes whole 12-byte blocks; the switch below handles the 0 to 11 bytes left over.
            for (position = 0; position <= data.Length - 12; position += 12)
            {
                a += (uint)data[position + 0]
                    | ((uint)data[position + 1] << 8)
                    | ((uint)data[position + 2] << 16)
                    | ((uint)data[position + 3] << 24);
                b += (uint)data[position + 4]
                    | ((uint)data[position + 5] << 8)
                    | ((uint)data[position + 6] << 16)
                    | ((uint)data[position + 7] << 24);
                c += (uint)data[position + 8]
                    | ((uint)data[position + 9] << 8)
                    | ((uint)data[position + 10] << 16)
                    | ((uint)data[position + 11] << 24);
                Mix(ref a, ref b, ref c);
            }

            // report the length as the last item.
            c += (uint)data.Length;

            // We're doing this entire calculation using unchecked 32-bit unsigned integers.
            // BUT...  we need to cut off the bottom 8 bits of all the pieces at the end.
            switch (data.Length - position)
            {
                case 11:
                    // Each case falls through to the ones below, so k leftover bytes add bytes k-1
                    // down to 0.
                    c += (uint)data[position + 10] << 24;
                    goto case 10;
                case 10:
                    c += (uint)data[position + 9] << 16;
                    goto case 9;
                case 9:
                    c += (uint)data[position + 8] << 8;

                    goto case 8;
                case 8:
                    b += (uint)data[position + 7] << 24;
                    goto case 7;
                case 7:
                    b += (uint)data[position + 6] << 16;
                    goto case 6;
                case 6:
                    b += (uint)data[position + 5] << 8;

                    goto case 5;
                case 5:
                    b += (uint)data[position + 4];
                    goto case 4;
                case 4:
                    a += (uint)data[position + 3] << 24;
                    goto case 3;
                case 3:
                    a += (uint)data[position + 2] << 16;
                    goto case 2;
                case 2:
                    a += (uint)data[position + 1] << 8;
                    goto case 1;
                case 1:
                    a += (uint)data[position + 0];
                    // case 0: nothing left to add
                    break;
            }
            Mix(ref a, ref b, ref c);

            return c;
        }

        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            a -= b; a -= c; a ^= c >> 13;
            b -= c; b -= a; b ^= a << 8;
            c -= a; c -= b; c ^= b >> 13;
            a -= b; a -= c; a ^= c >> 12;
            b -= c; b -= a; b ^= a << 16;
            c -= a; c -= b; c ^= b >> 5;
            a -= b; a -= c; a ^= c >> 3;
            b -= c; b -= a; b ^= a << 10;
            c -= a; c -= b; c ^= b >> 15;
        }

        private static ushort Hash16Jenkins(byte[] data)
        {
            uint foo = Hash32Jenkins(data);
            // Keeps the top 16 bits of the 32-bit result.
            return (ushort)(foo >> 16);
        }

        private static ushort Hash16Jenkins(string data)
        {
            // Words are hashed as UTF-16 little-endian bytes, so the same word always gives the
            // same code.
            return Hash16Jenkins(UnicodeEncoding.Unicode.GetBytes(data));
        }

        private static readonly HashSet<string> StopWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AN", "AND", "ANY", "ARE", "AS", "BE", "BEEN", "BEING", "BUT", "BY", "DO",
            "DOES", "FOR", "HAD", "HAS", "HAVE", "HAVING", "HE", "HER", "HERE",
            "HERSELF", "HIM", "HIMSELF", "HIS", "HOWEVER", "IF", "INSTEAD", "IS",
            "IT", "ITS", "ITSELF", "LET", "LL", "MAYBE", "ME", "MERELY", "MR", "MRS",
            "MUCH", "MUST", "MY", "MYSELF", "NONE", "NOR", "NOT", "NOTHING", "OF",
            "OFF", "OFTEN", "OKAY", "OTHER", "OTHERS", "OUR", "PER", "PERHAPS",
            "PROBABLY", "PUT", "RE", "SAME", "SHE", "SO", "THAN", "THAT", "THATS", "THE",
            "THEIR", "THEM", "THEMSELVES", "THEN", "THERE", "THEREABOUTS",
            "THEREAFTER", "THEREFOR", "THEREFORE", "THEREOF", "THERETO", "THESE",
            "THEY", "THIS", "THOSE", "THOUGH", "TO", "TOO", "WAS", "WE", "WERE", "WHAT",
            "WHATEVER", "WHATSOEVER", "WHEN", "WHENEVER", "WHERE", "WHEREAS",
            "WHEREBY", "WHEREUPON", "WHETHER", "WHO", "WHOEVER", "WHOM", "WHOSE", "WITH",
            "WOULD", "YET", "YOU", "YOUR", "YOURS", "YOURSELF"
        };

        /// <summary>
        /// Splits on runs of whitespace and punctuation; symbols such as $ or + stay inside tokens.
        /// </summary>
        private static readonly Regex WordSplitRegex = new Regex(@"[\s\p{P}]+", RegexOptions.Compiled); // \s == regex whitespace, P = punctuation.

    }
}
