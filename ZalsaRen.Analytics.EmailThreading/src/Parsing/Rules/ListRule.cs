/*
 * Repetition rule: it matches a member, then a separator followed by another member as many times
 * as they appear, with whitespace allowed around separators, and gathers separators and members
 * under one unnamed node.
 */
using System;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Rules
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a grammar term that matches a sequence of repetitions of the same term.
    /// </summary>
    class ListRule : GrammarTerm
    {
        private readonly GrammarTerm _member;
        private readonly GrammarTerm _separator;
        private readonly bool _allowEmpty;

        public ListRule(GrammarTerm member, GrammarTerm separator, bool allowEmpty)
        {
            _member = member;
            _separator = separator;
            _allowEmpty = allowEmpty;
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState, ParseTrace trace = null)
        {
            if (trace == null)
                throw new ArgumentNullException("trace");

            var nodes = new List<ParseNode>();
            nextState = scanner;
            StringScanner end;
            var tr = trace.Indent();
            do
            {
                // end marks the position just after the last accepted member, before any trailing
                // whitespace or separator.
                end = nextState;
                nextState = end.ConsumeWhitespace();
                ParseNode sep = null;
                if (nodes.Count > 0 && _separator != null)
                {
                    // A separator is tried only after the first member; with no separator term,
                    // members follow one another after optional whitespace.
                    sep = _separator.TryMatch(nextState, out nextState, tr);
                    if (sep == null)
                        break;
                    nextState = nextState.ConsumeWhitespace();
                }

                var node = _member.TryMatch(nextState, out nextState, tr);
                if (node == null)
                    break;
                // A separator is kept only when the member after it also matched.
                if (sep != null)
                    nodes.Add(sep);
                nodes.Add(node);
            }
            while (true);

            if (_allowEmpty || nodes.Count > 0)
            {
                // Rewinding to end leaves a dangling separator unconsumed: for "a, b," with
                // separator ",", the children are a, ",", b and the scan stops right after b.
                nextState = end;
                return new NonTerminalNode("", nodes.ToArray());
            }

            nextState = scanner;
            return null;
        }
    }
}
