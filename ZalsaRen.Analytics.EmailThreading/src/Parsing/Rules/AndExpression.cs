/*
 * Sequence rule that tries each sub-term in order from where the previous one stopped, with
 * optional whitespace skipping between terms, and succeeds only if every sub-term matches.
 */
using System;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Rules
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a grammar term that matches if all of the terms it references match. Usually, this term is denoted by
    /// the ' ' character in a grammar.
    /// </summary>
    class AndExpression : Expression
    {
        /// <summary>
        /// When true, whitespace is skipped before every term except the first, so term A can take
        /// "x" and term B then take "y" in "x   y".
        /// </summary>
        internal bool PermitWhitespace = true;

        internal AndExpression(GrammarTerm[] newList)
            : base(newList)
        {
        }

        public AndExpression(GrammarTerm t1, GrammarTerm t2)
            : base(new[] {t1, t2})
        {
        }

        /// <summary>
        /// Returns a new, longer sequence and leaves this one unchanged; the new one has
        /// PermitWhitespace at its default of true.
        /// </summary>
        public AndExpression Append(GrammarTerm term)
        {
            var newList = new GrammarTerm[Terms.Length + 1];
            Terms.CopyTo(newList, 0);
            newList[Terms.Length] = term;
            return new AndExpression(newList);
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState, ParseTrace trace = null)
        {
            // A trace is required even though the parameter defaults to null.
            if (trace == null)
                throw new ArgumentNullException("trace");

            var nodes = new List<ParseNode>();
            nextState = scanner;
            bool first = false;
            var tr = trace.Indent();
            foreach (var gt in Terms)
            {
                if (first && PermitWhitespace)
                    nextState = nextState.ConsumeWhitespace();
                first = true;
                var node = gt.TryMatch(nextState, out nextState, tr);
                if (node == null)
                {
                    // A failing term rewinds to the start position, so the caller sees no input
                    // consumed.
                    nextState = scanner;
                    return null;
                }
                nodes.Add(node);
            }
            return new NonTerminalNode(String.Empty, nodes.ToArray());
        }

        public override string ToString()
        {
            return String.Join(" + ", Terms.Select(x => x.ToString()));
        }
    }
}
