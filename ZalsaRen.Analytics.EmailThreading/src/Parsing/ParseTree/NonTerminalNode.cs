using System.Linq;
using System;
using System.Collections.Generic;

namespace ZalsaRen.Analytics.EmailThreading.Parsing.ParseTree
{
    /// <summary>
    /// Represents a node in the parse tree that maps to more than a single literal.
    /// </summary>
    class NonTerminalNode : ParseNode
    {
        private readonly ParseNode[] _children;

        public IEnumerable<ParseNode> Children
        {
            get { return _children; }
        }

        internal NonTerminalNode(string type, ParseNode[] children)
            : base(type)
        {
            _children = children;
        }

        internal override string GetPrintout(int indent)
        {
            var initial = base.GetPrintout(indent);
            indent += 2;

            return initial + "\n" + String.Join("\n", Children.Select(x => x.GetPrintout(indent)));
        }

        /// <summary>
        /// Yields the descendant nodes of this instance that are named accordingly, without descending into matching nodes.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override IEnumerable<ParseNode> GetChildren(string type)
        {
            // Searches depth first in child order. A node whose name matches, ignoring case, is
            // returned without searching below it.
            foreach (var child in Children)
            {
                if (String.Compare(child.Name, type, StringComparison.OrdinalIgnoreCase) == 0)
                    yield return child;
                else
                {
                    foreach (var grandchild in child.GetChildren(type))
                        yield return grandchild;
                }
            }
        }

        public override string FindTokenAndGetText()
        {
            // Follows only the first child at each level. The text of later siblings is never
            // included.
            return (Children.FirstOrDefault() ?? new EmptyNode()).FindTokenAndGetText();
        }
    }
}
