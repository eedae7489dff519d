/*
 * Character-class terminal: it consumes the longest run of characters inside a set of characters
 * and Unicode categories built from a small class syntax, or outside that set when the inverse
 * flag is on, and returns a TerminalNode over that run. Characters in the set compare
 * case-insensitively because both the set and the input character are upper-cased. With name rules
 * on, an "O'" prefix is accepted, the run must contain a letter, and an "@" followed by letters is
 * looked past when checking EndingDelimiters. The run must reach the minimum length.
 */
using System.Globalization;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Terminals
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a constant string within a grammar.
    /// </summary>
    class TextLiteral : Terminal
    {
        private static readonly bool GenerateTrace = false;
        /// <summary>
        /// Worked out at construction so that Matches skips an empty set.
        /// </summary>
        private readonly bool _useCategories;
        private readonly bool _useCharacters;
        private readonly HashSet<UnicodeCategory> _categories = new HashSet<UnicodeCategory>();
        private readonly HashSet<char> _characters = new HashSet<char>();
        private readonly string _definitionString;
        private readonly bool _inverse;
        private readonly bool _nameRules;
        private readonly int _minimum;
        /// <summary>
        /// If set, the character right after the run, or after a looked-past domain, must be one of
        /// these or the end of text; otherwise the run is discarded.
        /// </summary>
        public char[] EndingDelimiters { get; set; }

        public TextLiteral(string name, string characterClass, bool inverse = false, int minimum = 1, bool nameRules = false)
            : base(name)
        {
            ParseClassDefinition(characterClass);
            _useCategories = _categories.Count > 0;
            _useCharacters = _characters.Count > 0;
            _definitionString = characterClass;
            _inverse = inverse;
            _minimum = minimum;
            _nameRules = nameRules;
        }

        /// <summary>
        /// Parses the specified string to interpret it as a set of Unicode categories or characters.
        /// </summary>
        /// <param name="s"></param>
        private void ParseClassDefinition(string s)
        {
            // In the syntax, a backslash starts an escape, x-y is an inclusive range and anything
            // else is a literal; for "a-z_" the loop adds A to Z, then the underscore.
            for (int k = 0; k < s.Length; k++)
            {
                if (s[k] == '\\')
                {
                    // Escape sequence.
                    k++;
                    InterpretEscapeSequence(s[k]);
                }
                else if (k < s.Length - 2 && s[k + 1] == '-')
                {
                    // Character range.
                    k += 2;
                    // A dash forms a range only when a character follows it, so the trailing dash
                    // in "ab-" is taken as a literal.
                    InterpretCharacterRange(s[k - 2], s[k]);
                }
                else
                {
                    // Regular character
                    _characters.Add(Char.ToUpperInvariant(s[k]));
                }
            }
        }

        /// <summary>
        /// Interpret an escape sequence.
        /// </summary>
        /// <param name="c"></param>
        private void InterpretEscapeSequence(char c)
        {
            switch (c)
            {
                // Word characters are letters of every kind, decimal digits and connector
                // punctuation such as the underscore; they are matched by category, not
                // upper-cased.
                case 'w':
                    AddCategories(
                        UnicodeCategory.LowercaseLetter,
                        UnicodeCategory.UppercaseLetter,
                        UnicodeCategory.TitlecaseLetter,
                        UnicodeCategory.OtherLetter,
                        UnicodeCategory.ModifierLetter,
                        UnicodeCategory.DecimalDigitNumber,
                        UnicodeCategory.ConnectorPunctuation);
                    break;
                case 'r':
                    _characters.Add('\r');
                    break;
                case 'n':
                    _characters.Add('\n');
                    break;
                case 'v':
                    _characters.Add('\v');
                    break;
                case '\\':
                    _characters.Add('\\');
                    break;
                // Any other escape letter throws, so a bad class fails at construction.
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Add all characters between the two provided characters (inclusive) to the character class.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        private void InterpretCharacterRange(char start, char end)
        {
            // Both ends are included and upper-cased; the range follows the code-point order of
            // the characters as written.
            for (char c = start; c <= end; c++)
                _characters.Add(Char.ToUpperInvariant(c));
        }

        private void AddCategories(params UnicodeCategory[] categories)
        {
            foreach (var c in categories)
                _categories.Add(c);
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState, ParseTrace trace = null)
        {
            if (trace == null)
                throw new ArgumentNullException("trace");

            nextState = scanner;
            // With name rules, checkedName stays true until a letter is consumed, so a run of only
            // digits or punctuation is rejected.
            bool checkedName = _nameRules;
            // Skips a leading O followed by an apostrophe, so an "O'" prefix is part of the span
            // but does not count toward the letter check.
            if (_nameRules)
                nextState = LookForSpecialNameStarts(nextState);

            while (!nextState.AtEnd && Matches(nextState.Current))
            {
                if (checkedName && Char.IsLetter(nextState.Current))
                    checkedName = false;

                nextState = nextState.Next();
            }

            // theEnd is used only for the delimiter check; the returned span never includes a
            // skipped "@" and its letters.
            var theEnd = nextState;
            if (_nameRules)
                theEnd = ScanPastGarbageDomain(nextState);
            if (!theEnd.AtEnd && EndingDelimiters != null && !EndingDelimiters.Contains(theEnd.Current))
                nextState = scanner;

            // For minimum 2 and a start at index 10, the run must reach index 12 or beyond.
            if (!checkedName && nextState.Index >= scanner.Index + _minimum)
            {
                var node = new TerminalNode(Name, scanner, nextState);
                if (GenerateTrace)
                    trace.AppendLine("[" + Name + ": " + node.Text + "]");
                return node;
            }
            return null;
        }

        private static StringScanner LookForSpecialNameStarts(StringScanner scanner)
        {
            if (!scanner.AtEnd && (scanner.Current == 'o' || scanner.Current == 'O'))
            {
                var next = scanner.Next();
                if (!next.AtEnd && next.Current == '\'')
                    return next.Next();
            }
            return scanner;
        }

        private static StringScanner ScanPastGarbageDomain(StringScanner scanner)
        {
            // Only letters are skipped after the "@", so a dot stops the scan.
            if (!scanner.AtEnd && scanner.Current == '@')
            {
                scanner = scanner.Next();
                while (!scanner.AtEnd && Char.IsLetter(scanner.Current))
                    scanner = scanner.Next();
            }
            return scanner;
        }

        /// <summary>
        /// Determines whether the provided character matches this instance.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool Matches(char c)
        {
            // XOR with _inverse flips the result; with an empty class and _inverse set, every
            // character matches.
            return _inverse ^ (_useCategories && _categories.Contains(Char.GetUnicodeCategory(c)) 
                || _useCharacters && _characters.Contains(Char.ToUpperInvariant(c)));
        }

        public override string ToString()
        {
            return "[" + _definitionString + "]";
        }
    }
}
