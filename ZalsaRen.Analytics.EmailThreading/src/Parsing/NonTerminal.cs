/*
 * Gives a grammar rule a name and relabels whatever the rule matches with that name, so the parse
 * tree shows which rule produced each part. Rule may be assigned after construction, which lets
 * rules refer to nonterminals defined later or to themselves.
 */
using System;
using System.Linq;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// A grammar symbol that is a composite of other grammar symbols.
    /// </summary>
    public class NonTerminal : Symbol
    {
        /// <summary>
        /// Gates only the trace lines; the indented trace is still created and passed down either
        /// way.
        /// </summary>
        private static readonly bool GenerateTrace;

        public NonTerminal(string name)
            : base(name)
        { }

        /// <summary>
        /// The rule which defines this symbol.
        /// </summary>
        public GrammarTerm Rule { get; set; }

        /// <summary>
        /// Will be attempted if there's no parse match
        /// </summary>
        public GrammarTerm Fallback { get; set; }

        /// <summary>
        /// Needs a non-null trace and a Rule already assigned.
        /// </summary>
        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState,
                                           ParseTrace trace = null)
        {
            if (trace == null)
                throw new ArgumentNullException("trace");

            var indentedTrace = trace.Indent();
            if (GenerateTrace)
            {
                trace.AppendLine("{ Matching " + Name + " on \"" +
                                 scanner.ToString(16).Trim('[', ']') + "\":");
            }

            var suffix = ": matched }";
            var match = Rule.TryMatch(scanner, out nextState, indentedTrace);
            
            // The fallback restarts from the original scanner, and its end state replaces the one
            // from the failed Rule.
            if (match == null && Fallback != null)
            {
                match = Fallback.TryMatch(scanner, out nextState, indentedTrace);
                suffix = ": matched (with fallback) }";
            }

            var parent = match as NonTerminalNode;
            // An unnamed composite match takes this symbol's name and keeps its children; a named
            // match from a nested nonterminal is returned as it is.
            if (parent != null && string.IsNullOrEmpty(match.Name))
            {
                match = new NonTerminalNode(Name, parent.Children.ToArray());
            }
            else if (match is TerminalNode)
            {
                // A lone terminal is wrapped so the result carries this name.
                match = new NonTerminalNode(Name, new[] { match });
            }

            if (GenerateTrace)
            {
                if (match != null)
                {
                    trace.AppendLine(Name + suffix);
                }
                else
                {
                    trace.AppendLine(Name + " failed }");
                }
            }

            return match;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
