namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// A terminal symbol in the grammar: takes a scanner and answers a parse node.
    /// </summary>
    internal abstract class Terminal: Symbol
    {
        protected Terminal(string name) : base(name)
        { }
    }
}
