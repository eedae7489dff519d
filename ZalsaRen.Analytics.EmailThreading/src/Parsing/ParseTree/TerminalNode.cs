/*
 * Leaf parse node that records a span of scanned text as its source string, start index and
 * length, and cuts the text out only when asked.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree
{
    /// <summary>
    /// Represents a node in the parse tree that maps to a single span of the source text.
    /// </summary>
    class TerminalNode : ParseNode
    {
        private readonly string _source;
        private readonly int _position;
        private readonly int _length;

        /// <summary>
        /// Both scanners must walk the same text, and the span runs up to but not including end, so
        /// indexes 5 and 9 give four characters.
        /// </summary>
        internal TerminalNode(string name, StringScanner start, StringScanner end)
            : base(name)
        {
            _source = start.Text;
            _position = start.Index;
            _length = end.Index - start.Index;
        }

        /// <summary>
        /// Substring runs on every read.
        /// </summary>
        public string Text
        {
            get { return _source.Substring(_position, _length); }
        }

        public override IEnumerable<ParseNode> GetChildren(string type)
        {
            yield break;
        }

        public override string FindTokenAndGetText()
        {
            return Text;
        }

        public override string ToString()
        {
            return string.Format("[{0}: '{1}']", Name, Text);
        }
    }
}
