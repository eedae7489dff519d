/*
 * Matches a fixed text case-insensitively at the scanner's position, returning a terminal node
 * over the matched characters, or null with the scanner left unchanged.
 */
using System;
using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Terminals
{
    /// <summary>
    /// A terminal that is a string literal from the source (e.g. <math>"."</math>)
    /// </summary>
    internal class Keyword : Terminal
    {
        public readonly string Text;

        private readonly string _upperText;

        private static readonly bool GenerateTrace;

        public Keyword(string text)
            : base("keyword")
        {
            Text = text;
            // Upper-cased once here so each match only converts the input characters.
            _upperText = text.ToUpperInvariant();
        }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState,
                                           ParseTrace trace = null)
        {
            // Unlike EmptyTerminal, this terminal requires a trace.
            if (trace == null)
                throw new ArgumentNullException("trace");

            nextState = scanner;
            foreach (var ch in _upperText)
            {
                // Nothing checks the character after the last one, so the keyword on matches the
                // first two letters of ONE.
                if (nextState.AtEnd || char.ToUpperInvariant(nextState.Current) != ch)
                {
                    // Reset so a failed match consumes nothing.
                    nextState = scanner;
                    return null;
                }

                nextState = nextState.Next();
            }

            if (GenerateTrace)
            {
                trace.AppendLine("[Keyword: " + Text + "]");
            }

            return new TerminalNode(Name, scanner, nextState);
        }

        public override string ToString()
        {
            return "'" + Text + "'";
        }
    }
}
