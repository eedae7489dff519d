using ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree;

namespace ZalsaRen.Analytics.EmailThreading.Parsing
{
    /// <summary>
    /// A named terminal symbol or non-terminal symbol in the grammar
    /// </summary>
    public abstract class Symbol : GrammarTerm
    {
        public readonly string Name;

        protected Symbol(string name)
        {
            Name = name;
        }
    }
}
