/*
 * Consumes characters up to, but not including, the next carriage return, line feed or vertical
 * tab, and always succeeds, with an empty span if the scanner already sits on a line break or at
 * the end.
 */
using System.Linq;

using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Terminals
{
    /// <summary>
    /// Terminal that matches until the next line break
    /// </summary>
    internal class RestOfLineLiteral : Terminal
    {
        private static readonly char[] LineTerminators = new[] { '\r', '\n', '\x000b' };

        public RestOfLineLiteral()
            : base("RestOfLine")
        { }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState,
                                           ParseTrace trace = null)
        {
            nextState = scanner;
            while(!nextState.AtEnd && !LineTerminators.Contains(nextState.Current))
            {
                nextState = nextState.Next();
            }
            // The line break itself stays for the next term.
            return new TerminalNode(Name, scanner, nextState);
        }
    }
}
