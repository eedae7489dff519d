using System;
using System.Collections.Generic;

using ZalsaRen.Analytics.EmailThreading.Parsing.Rules;
using ZalsaRen.Analytics.EmailThreading.Parsing.Terminals;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// The context-free grammar that defines the tokens that we want to 
    /// recognize/parse.
    /// </summary>
    public class Grammar
    {
        /// <summary>
        /// These variables are used in the grammar below
        /// </summary>
        internal static readonly EmptyTerminal Empty = new EmptyTerminal();
        /// <summary>
        /// Shared by every FullLine rule; it keeps no state of its own, so one instance serves all
        /// grammars.
        /// </summary>
        private static readonly RestOfLineLiteral RestOfLine = new RestOfLineLiteral();

        /// <summary>
        /// Gets or sets the 'Root' of the grammar, where parsing begins.
        /// </summary>
        protected internal Symbol Root { get; set; }

        /// <summary>
        /// Gets a GrammarTerm for the given keyword string.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected static GrammarTerm Key(string s)
        {
            return new Keyword(s);
        }

        /// <summary>
        /// Parses the specified scanner (restricting the match to the given state!).
        /// </summary>
        /// <param name="scanner">The scanner.</param>
        /// <param name="rest">The rest.</param>
        /// <returns></returns>
        public ParseNode Parse(StringScanner scanner, out StringScanner rest)
        {
            // A fresh trace per call keeps output from separate parses from mixing in one builder.
            var trace = ParseTrace.Create();
            var match = Root.TryMatch(scanner, out rest, trace);

            if (match == null)
            {
                // On failure the caller gets back the untouched input scanner, so nothing is
                // consumed.
                rest = scanner;
            }

            return match;
        }

        /// <summary>
        /// Returns a grammar term that matches a concatenation of two or more rules.
        /// </summary>
        /// <param name="terms">The terms.</param>
        /// <returns></returns>
        protected static GrammarTerm Concatenate(params GrammarTerm[] terms)
        {
            return new AndExpression(terms) {PermitWhitespace = false};
        }

        /// <summary>
        /// Creates the plus rule.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        protected static GrammarTerm MakePlusRule(GrammarTerm member)
        {
            // A plus rule is a list rule that needs at least one member; the false flag marks it
            // as not allowing an empty list.
            return new ListRule(member, null, false);
        }

        /// <summary>
        /// Creates the plus rule with separator.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        protected static GrammarTerm MakePlusRule(GrammarTerm member, GrammarTerm separator)
        {
            return new ListRule(member, separator, false);
        }

        /// <summary>
        /// Makes the star rule.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <returns></returns>
        protected static GrammarTerm MakeStarRule(GrammarTerm member)
        {
            // A star rule passes true, so an empty list also counts as a match.
            return new ListRule(member, null, true);
        }

        /// <summary>
        /// Makes the star rule with separator.
        /// </summary>
        /// <param name="member">The member.</param>
        /// <param name="separator">The separator.</param>
        /// <returns></returns>
        protected static GrammarTerm MakeStarRule(GrammarTerm member, GrammarTerm separator)
        {
            return new ListRule(member, separator, true);
        }

        /// <summary>
        /// Makes a rule that is a string quoted by one of many quote marks
        /// </summary>
        /// <param name="content"></param>
        /// <param name="quoteMarks"></param>
        /// <param name="redundancy"></param>
        /// <returns></returns>
        protected static GrammarTerm MakeQuoteRule(NonTerminal content,
                                                   IEnumerable<Tuple<char, char>> quoteMarks,
                                                   bool redundancy = false)
        {
            // The redundancy flag is handed to QuoteRule unchanged; the grammar sets it on quoted
            // addresses and quoted names.
            return new QuoteRule(content, quoteMarks, redundancy);
        }

        /// <summary>
        /// Returns a rule that counts any string ending in a line termination
        /// </summary>
        /// <param name="term"></param>
        /// <returns></returns>
        protected static GrammarTerm FullLine(GrammarTerm term)
        {
            // Matches the term, then everything up to the next line break, without consuming the
            // break itself.
            return Concatenate(term, RestOfLine);
        }
    }
}
