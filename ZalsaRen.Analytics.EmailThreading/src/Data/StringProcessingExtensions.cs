namespace ZalsaRen.Analytics.EmailThreading.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using IXVARO.Analytics.Common.TextProcessing.Cleaning;

    /// <summary>
    /// Contains String extensions that are specific to the Email Threading project.
    /// </summary>
    internal static class StringProcessingExtensions
    {
        private static readonly Regex WhitespaceRegex = new Regex(@"\s+", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Gets a unique set n-grams, consisting of n words from the string.
        /// </summary>
        /// <param name="str">The string to parse into n-grams.</param>
        /// <param name="gramSize">The number of words in the grams.</param>
        /// <returns>A non-duplicated set of n-grams.</returns>
        internal static HashSet<string> GetGrams(this string str, int gramSize)
        {
            // The text is lowercased before splitting, so grams that differ only in case become
            // one set entry. A null string throws here.
            return new HashSet<string>(EnumerateGrams(str.ToLower(), gramSize));
        }

        /// <summary>
        /// Enumerates all of the n-grams, consisting of n words from the string.
        /// </summary>
        /// <param name="s">The string to parse intag n-grams.</param>
        /// <param name="gramSize">The size of the n-grams.</param>
        /// <returns>An enumeration of all the n-grams for this string.</returns>
        private static IEnumerable<string> EnumerateGrams(string s, int gramSize)
        {
            if (String.IsNullOrWhiteSpace(s))
            {
                return Enumerable.Empty<string>();
            }

            // With no arguments, Split breaks on any whitespace and keeps empty entries. Double
            // spaces therefore produce empty words.
            string[] words = s.Split();

            // There is one gram per word position, with its words joined by no separator. For
            // example, "a b c" with gramSize 2 gives "ab", "bc", "c", so the last positions yield
            // shorter grams. A gramSize of 0 or less gives an empty string at every position.
            return words.Select((t, i) => String.Concat(TakeGrams(words, i, gramSize)));
        }

        /// <summary>
        /// Gets a string with one word from an array based on the index of the array plus 0 to N-1
        /// (where N is the size of the n-gram). If i+n is greater than the words array length, the
        /// grams are read up to the end of the array.
        /// </summary>
        /// <param name="words">Array of all words.</param>
        /// <param name="i">Zero-based index into words.</param>
        /// <param name="gramSize">Size of the n-gram.</param>
        /// <returns>An enumeration of the words of each n-gram that can be read starting at position i.</returns>
        private static IEnumerable<string> TakeGrams(string[] words, int i, int gramSize)
        {
            int stop = i + gramSize;
            // This clamp lets grams near the end read up to the last word instead of past it.
            if (i + gramSize > words.Length)
            {
                // From index i to the end of the array
                stop = words.Length;
            }

            for (; i < stop; i++)
            {
                yield return words[i];
            }
        }

        /// <summary>
        /// Removes all non-alphanumeric characters from the string as well as
        /// consolidating all consecutive whitespace characters to a single instance of
        /// whitespace.
        /// </summary>
        /// <param name="aString">The string to be cleaned.</param>
        /// <returns>A string containing only alphanumeric characters and single-instance
        /// whitespace.</returns>
        public static string Clean(this string aString)
        {
            // collapse whitespace via filtering out non-letters (except those required for foreign languages) then back into a string:
            aString = new string(CollapseWhitespace(RemoveNonLetterCharacters(aString)).ToArray());

            // no need to call foreign character cleaner after removing characters above (which includes those and maintains whitespace)
            // run it through the general cleaner in IXVARO.Analytics.Common.dll
            string cleaned = aString.Trim().ToLower();
            // Filtering happens before collapsing, so whitespace left next to removed punctuation
            // still merges into one space. Trim removes the single trailing space that the
            // collapse can leave.
            return new TextNormalizer().Clean(cleaned);
        }

        private static IEnumerable<char> RemoveNonLetterCharacters(IEnumerable<char> input)
        {
            // Surrogates are kept because IsLetterOrDigit returns false for a lone surrogate.
            // Without this, characters outside the Basic Multilingual Plane would be stripped.
            return input.Where(x => char.IsLetterOrDigit(x) || char.IsWhiteSpace(x) || char.IsHighSurrogate(x) || char.IsLowSurrogate(x));
        }

        private static IEnumerable<char> CollapseWhitespace(IEnumerable<char> input)
        {
            // Starting true drops leading whitespace, and each later run becomes one space. For
            // example, "  a\t\tb " gives "a b ".
            bool skipNext = true;
            
            foreach (var c in input)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (!skipNext)
                    {
                        yield return ' ';
                        skipNext = true;
                    }
                    continue;
                }
                yield return c;
                skipNext = false;
            }
        }

        public static string ConsolidateWhitespace(this string s)
        {
            // Unlike Clean, this keeps punctuation and case and can leave one leading or trailing
            // space.
            return WhitespaceRegex.Replace(s, " ");
        }
    }
}
