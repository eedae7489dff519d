using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.Terminals
{
    /// <summary>
    /// A terminal that matches anything, but does not advance.
    /// </summary>
    internal class EmptyTerminal : Terminal
    {
        public EmptyTerminal()
            : base("Empty")
        { }

        public override ParseNode TryMatch(StringScanner scanner, out StringScanner nextState,
                                           ParseTrace trace = null)
        {
            // Always succeeds without consuming anything; it makes a rule optional when used as "x
            // | Empty".
            nextState = scanner;
            return new EmptyNode();
        }
    }
}
