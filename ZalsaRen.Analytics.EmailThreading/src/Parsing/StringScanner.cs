using System;
using System.Diagnostics;
using System.Linq;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// A wrapper for a string to provide object identity for 'cursors' (e.g. 
    /// character indexes in the string)
    /// </summary>
    public struct StringScanner
    {
        /// <summary>
        /// A value type, so copying a scanner saves a cursor position cheaply, and backtracking is
        /// just reusing an older copy.
        /// </summary>
        internal readonly string Text;
        public readonly int Index;
        /// <summary>
        /// Exclusive end position; AtEnd compares against it instead of the text length, so a
        /// scanner can cover a substring.
        /// </summary>
        private readonly int _end;

        public char Current
        {
            get
            {
                // Throws past the end of the text; check AtEnd first.
                return Text[Index];
            }
        }

        public bool AtEnd
        {
            get { return Index >= _end; }
        }

        [DebuggerStepThrough]
        public StringScanner(string text)
            : this(text, 0)
        { }

        [DebuggerStepThrough]
        private StringScanner(string text, int index)
            : this(text, index, text.Length)
        { }

        [DebuggerStepThrough]
        private StringScanner(string text, int index, int end)
        {
            Text = text;
            Index = index;
            _end = end;
        }

        [DebuggerStepThrough]
        public StringScanner Next()
        {
            return new StringScanner(Text, Index + 1, _end);
        }

        [DebuggerStepThrough]
        public StringScanner ScannerTo(StringScanner end)
        {
            // Gives a scanner from this position up to the other scanner's position, which must be
            // in the same text.
            return new StringScanner(Text, Index, end.Index);
        }

        [DebuggerStepThrough]
        public StringScanner ConsumeWhitespace()
        {
            var result = this;
            while (!result.AtEnd && char.IsWhiteSpace(result.Current))
            {
                result = result.Next();
            }

            return result;
        }

        [DebuggerStepThrough]
        public string ToString(int maxCharacters)
        {
            if (AtEnd)
            {
                return string.Empty;
            }
            else
            {
                // Shows at most maxCharacters, with CR and LF escaped so the trace stays on one
                // line.
                return "[" + Text.Substring(Index, Math.Min(Text.Length - Index, maxCharacters))
                        .Replace("\r", "\\r").Replace("\n", "\\n") + "]";
            }
        }

        [DebuggerStepThrough]
        public override string ToString()
        {
            if (!AtEnd)
            {
                return Text.Substring(Index, _end - Index);
            }

            return "";
        }

        /// <summary>
        /// Returns a scanner pointing to the first character after the end of the current line
        /// </summary>
        /// <returns>The new scanner</returns>
        [DebuggerStepThrough]
        public StringScanner ReadToEndOfLine()
        {
            // Searches to the end of the whole text, not just to _end.
            var eol = Text.IndexOfAny(Newlines, Index);
            if (eol < Index)
            {
                // If no line break is found, the result is an empty scanner at the end.
                return new StringScanner(Text, _end, _end);
            }

            var next = eol + 1;
            // CRLF counts as one break, so "a\r\nb" resumes at 'b'.
            if (Text[eol] == '\r' && next < Text.Length && Text[next] == '\n')
            {
                eol = next;
            }

            return new StringScanner(Text, eol + 1, _end);
        }

        /// <summary>
        /// Advances past whitespace at the beginning of the scanner and returns the new scanner
        /// and removes whitespace characters at the end of the scanner to return the new scanner
        /// </summary>
        /// <returns></returns>
        [DebuggerStepThrough]
        public StringScanner Trim()
        {
            // advance past whitespace at the beginning
            var index = Index;
            var end = _end;
            while(index < _end && char.IsWhiteSpace(Text[index])) index++;

            // removes whitespace characters at the end
            do end--;
            while (index < end && char.IsWhiteSpace(Text[end]));
            // For all-whitespace input, the end falls back to the start, giving an empty scanner,
            // not a negative range.
            if (end < index)
                end = index;
            else
                end++;

            return new StringScanner(Text, index, end);
        }

        // Removes the endpoint that was set by the scanner's constructor.
        [DebuggerStepThrough]
        internal StringScanner RemoveEndpoint()
        {
            // Resets the end to the full text length.
            return new StringScanner(Text, Index);
        }

        private static readonly char[] Newlines = new[] {'\r', '\n', '\x000b'};
    }
}
