/*
 * Ordered choice rule that tries its alternatives from the same start position in order and
 * returns the first that matches, without trying later ones; the result never carries a name.
 */
using System;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Rules
{
    /// <summary>
    /// Represents a grammar term that matches if one of the terms it references match. Usually, this term is denoted
    /// by the '|' character in a grammar.
    /// </summary>
    class OrExpression : Expression
    {
        /// <summary>
        /// Fixed at false, so the AppendLine calls below never run.
        /// </summary>
        private static readonly bool GenerateTrace = false;

        internal OrExpression(GrammarTerm[] newList)
            : base(newList)
        {
        }

        public OrExpression(GrammarTerm t1, GrammarTerm t2)
            : base(new[] {t1, t2})
        {
        }

        /// <summary>
        /// Returns a new choice with the term added last, leaving this one unchanged.
        /// </summary>
        public Expression Append(GrammarTerm term)
        {
            var newList = new GrammarTerm[Terms.Length + 1];
            Terms.CopyTo(newList, 0);
            newList[Terms.Length] = term;
            return new OrExpression(newList);
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState, ParseTrace trace = null)
        {
            if (trace == null)
                throw new ArgumentNullException("trace");

            var tr = trace.Indent();
            foreach (var gt in Terms)
            {
                if (GenerateTrace)
                    trace.AppendLine("{ Trying " + gt + " ");
                // Every alternative starts from scanner, not from where a failed alternative
                // stopped.
                var node = gt.TryMatch(scanner, out nextState, tr);
                if (node != null)
                {
                    if (GenerateTrace)
                        trace.AppendLine(" " + gt + " matched }");
                    // A named node or a terminal is wrapped in an unnamed non-terminal, so name
                    // lookups through GetChildren still find it one level down.
                    if (!String.IsNullOrEmpty(node.Name) || node is TerminalNode)
                        node = new NonTerminalNode("",new [] {node});
                    return node;
                }
                if (GenerateTrace)
                    trace.AppendLine(" " + gt + " failed }");
            }
            nextState = scanner;
            return null;
        }

        public override string ToString()
        {
            return String.Join(" | ", Terms.Select(x => x.ToString()));
        }
    }
}
