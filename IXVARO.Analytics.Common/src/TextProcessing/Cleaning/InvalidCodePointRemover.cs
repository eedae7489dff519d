using System;
using System.Text;


namespace IXVARO.Analytics.Common.TextProcessing.Cleaning
{
    /// <summary>
    /// Replaces unpaired surrogates and noncharacters with U+FFFD; a valid surrogate pair is kept
    /// as two chars.
    /// </summary>
    public class InvalidCodePointRemover : ITextCleaner
    {
        private const char ReplacementCharacter = '\uFFFD';

        public string Clean(string text)
        {
            // Fast path that returns the same instance when nothing needs replacing, avoiding a
            // copy.
            if (IsAllValid(text))
            {
                return text;
            }

            var sb = new StringBuilder(text.Length);

            for (int x = 0; x < text.Length; x++)
            {
                if (Char.IsSurrogatePair(text, x))
                {
                    if (IsValidCodePoint(text, x))
                    {
                        sb.Append(text[x]);
                        sb.Append(text[x + 1]);
                    }
                    else
                    {
                        sb.Append(ReplacementCharacter);
                    }

                    // Skips the low half of the pair so it is not checked again on its own.
                    x++;
                }
                else if (IsValidCodePoint(text, x))
                {
                    sb.Append(text[x]);
                }
                else
                {
                    sb.Append(ReplacementCharacter);
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Determines if the input does not contain any surrogate pair errors or invalid code points.
        /// </summary>
        private static bool IsAllValid(string input)
        {
            try
            {
                for (int i = 0; i < input.Length; i++)
                {
                    if (!IsValidCodePoint(input, i))
                    {
                        return false;
                    }
                    // Past IsValidCodePoint, a high surrogate always has a low partner, so the
                    // pair is skipped as one.
                    if (Char.IsHighSurrogate(input, i))
                    {
                        i++;
                    }
                }

                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }


        /// <summary>
        /// Determines whether a character represents a valid code point.
        /// </summary>
        public static bool IsValidCodePoint(char c)
        {
            return IsValidCodePoint(c.ToString(), 0);
        }

        /// <summary>
        /// Determines whether the character at the given position represents a valid code point.
        /// </summary>
        public static bool IsValidCodePoint(string text, int position)
        {
            if (Char.IsLowSurrogate(text, position))
            {
                // all low surrogates must be preceded by high surrogates
                return false;
            }
            if (Char.IsHighSurrogate(text, position))
            {
                // all high surrogates must be followed by a low surrogate
                if (position + 1 >= text.Length || !Char.IsLowSurrogate(text, position + 1))
                {
                    return false;
                }
            }

            var codePoint = Char.ConvertToUtf32(text, position);

            // Rejects the noncharacters U+FDD0 to U+FDEF and every code point ending in FFFE or
            // FFFF, for example U+1FFFE; everything else up to U+10FFFF passes.
            return codePoint < 0xFDD0 || codePoint >= 0xFDF0 && (codePoint & 0xFFFF) != 0xFFFF && (codePoint & 0xFFFF) != 0xFFFE && codePoint <= 0x10FFFF;
        }
    }
}
