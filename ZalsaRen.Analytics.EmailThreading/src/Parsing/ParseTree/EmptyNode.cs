/*
 * Leaf parse node named "empty" with no children and empty text;
 * NonTerminalNode.FindTokenAndGetText falls back to it when it has no children.
 */
using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree
{
    internal class EmptyNode : ParseNode
    {
        public EmptyNode() : base("empty")
        {
        }

        public override IEnumerable<ParseNode> GetChildren(string type)
        {
            yield break;
        }

        public override string FindTokenAndGetText()
        {
            return "";
        }
    }
}
