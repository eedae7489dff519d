/*
 * Base of the parse tree: every node carries a name, can list named descendants, gives the text of
 * its first token and prints itself as an indented outline.
 */
using System.Linq;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree
{
    /// <summary>
    /// Represents a step in the parse of text.
    /// </summary>
    public abstract class ParseNode
    {
        public readonly string Name;

        public string GetPrintout()
        {
            return GetPrintout(0);
        }

        /// <summary>
        /// Each indent unit is two spaces, and NonTerminalNode adds 2 per level, so a child one
        /// level down is printed after 4 spaces.
        /// </summary>
        internal virtual string GetPrintout(int indent)
        {
            return new string(' ', indent*2) + ToString();
        }

        public abstract IEnumerable<ParseNode> GetChildren(string type);

        public abstract string FindTokenAndGetText();

        protected ParseNode(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Returns null when no descendant has the name.
        /// </summary>
        public ParseNode GetChild(string type)
        {
            return GetChildren(type).FirstOrDefault();
        }

        public override string ToString()
        {
            return "[" + Name + "]";
        }
    }
}
