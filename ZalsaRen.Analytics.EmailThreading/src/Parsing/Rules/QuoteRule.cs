/*
 * Matches content enclosed in a pair of quote marks, with whitespace allowed just inside the
 * marks, and returns only the content's node, so the marks leave nothing in the parse tree.
 */
using System;
using System.Collections.Generic;
using ZalsaRen.Analytics.EmailThreading.Parsing;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Rules
{
    /// <summary>
    /// Represents a quoted term. The quote mark can be a pair (such as a curly brace pair, both may be used) or a single
    /// mark such as a single or double quote.
    /// </summary>
    class QuoteRule : GrammarTerm
    {
        private readonly NonTerminal _content;
        private readonly Dictionary<char, char> _quoteMarks;
        private readonly bool _redundancy;

        /// <summary>
        /// Each tuple maps an opening mark to its closing one; a repeated opening mark makes
        /// Dictionary.Add throw.
        /// </summary>
        public QuoteRule(NonTerminal content, IEnumerable<Tuple<char,char>> quoteMarks, bool redundancy)
        {
            _content = content;
            _quoteMarks = new Dictionary<char, char>();
            foreach (var qm in quoteMarks)
                _quoteMarks.Add(qm.Item1, qm.Item2);
            _redundancy = redundancy;
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState, ParseTrace trace = null)
        {
            nextState = scanner;
            if (scanner.AtEnd)
                return null;
            char open = scanner.Current;
            char close;
            if (!_quoteMarks.TryGetValue(open, out close))
                return null;

            nextState = scanner.Next().ConsumeWhitespace();
            ParseNode node;
            // With redundancy, an extra opening mark recurses: if '"' maps to '"', the input
            // ""abc"" has its inner pair stripped by the recursive call, and the outer closing
            // mark is still required.
            if (_redundancy && !nextState.AtEnd && _quoteMarks.ContainsKey(nextState.Current))
            {
                node = TryMatch(nextState, out nextState, trace);
            }
            else
            {
                node = _content.TryMatch(nextState, out nextState, trace);
            }
            nextState = nextState.ConsumeWhitespace();
            if (nextState.AtEnd || nextState.Current != close)
                node = null;
            // The closing mark is stepped over even on failure, but the reset below puts the
            // position back at the start.
            nextState = nextState.Next();
            if (node == null)
                nextState = scanner;
            return node;
        }
    }
}
