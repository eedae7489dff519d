using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VELMELIA.GenUtils.Extensions;

namespace IXVARO.Eda.Analytics
{
    /// <summary>
    /// Removes configured phrases after both content and phrases have been reduced to word
    /// characters and single spaces, so punctuation and whitespace differences do not prevent a
    /// match.
    /// </summary>
    class ExcludedContentStripper
    {
        private readonly string[] _excludedContentPhrases;
             
        public ExcludedContentStripper(IEnumerable<string> excludedContentPhrases)
        {
            if (excludedContentPhrases != null)
            {
                // Sort phrase list by longest item to shortest
                _excludedContentPhrases = excludedContentPhrases.Select(i => ReplaceNonWordCharacters(i).Trim()).OrderByDescending(x => x.Length).ToArray();
            }
        }

        public string StripContent(string content)
        {
            string processedContent = content;

            // With no phrases the content is returned untouched, not normalized.
            if (_excludedContentPhrases != null && _excludedContentPhrases.Any())
            {
                // Strip content of all non-word characters to compare against phrase list
                processedContent = ReplaceNonWordCharacters(content);

                foreach (var excludedContentPhrase in _excludedContentPhrases)
                {
                    // A phrase made only of punctuation normalizes to empty and is skipped, since
                    // replacing an empty string is not allowed.
                    if (!string.IsNullOrEmpty(excludedContentPhrase))
                    {
                        // Each match becomes one space, which can leave doubled spaces; a single
                        // pass means text joined by an earlier replacement is not rechecked.
                        processedContent = processedContent.Replace(excludedContentPhrase, " ", StringComparison.InvariantCultureIgnoreCase);
                    }
                }
            }

            return processedContent;
        }

        /// <summary>
        /// Check wheter a character is a "word" character using unicode categories.  Uses 
        /// taken from this unicode spec: http://www.unicode.org/versions/Unicode3.0.0/images/a3--ch4-char-prop.gif
        /// 
        /// The following character property values are ordered, by the MS implementation of the enum types
        /// to allow easier comparison of whether or not a character is a letter or digit.
        ///            UnicodeCategory.UppercaseLetter = 0,
        ///            UnicodeCategory.LowercaseLetter = 1,
        ///            UnicodeCategory.TitlecaseLetter = 2,
        ///            UnicodeCategory.ModifierLetter = 3,
        ///            UnicodeCategory.OtherLetter = 4,
        ///            UnicodeCategory.NonSpacingMark = 5,
        ///            UnicodeCategory.SpacingCombiningMark = 6,
        ///            UnicodeCategory.EnclosingMark = 7,
        ///            UnicodeCategory.DecimalDigitNumber = 8,
        ///            UnicodeCategory.LetterNumber = 9,
        ///            UnicodeCategory.OtherNumber = 10,
        /// </summary>
        private static bool IsWordCharacter(char c)
        {
            int unicodeCategory = (int)Char.GetUnicodeCategory(c);
            // Letters (categories 0 to 4), decimal digits and connector punctuation such as
            // underscore count as word characters; marks and other numbers do not.
            return unicodeCategory <= (int)UnicodeCategory.OtherLetter || unicodeCategory == (int)UnicodeCategory.DecimalDigitNumber || unicodeCategory == (int)UnicodeCategory.ConnectorPunctuation;
        }

        private static string ReplaceNonWordCharacters(string input)
        {
            return new string(StripStringsOfNonWordCharacters(input).ToArray());
        }

        private static IEnumerable<char> StripStringsOfNonWordCharacters(string input)
        {
            // Each run of non-word characters collapses to a single space, e.g. "a, -b" becomes "a
            // b".
            bool wasLastCharSpace = false;
            foreach (var i in input)
            {
                if (IsWordCharacter(i))
                {
                    yield return i;
                    wasLastCharSpace = false;
                }
                else if (!wasLastCharSpace)
                {
                    yield return ' ';
                    wasLastCharSpace = true;
                }
            }
        }
    }
}
