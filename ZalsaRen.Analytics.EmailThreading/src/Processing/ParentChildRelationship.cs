/*
 * Fixed pairing of a parent message with its child message; the constructor rejects null for
 * either side.
 */
using System;
using ZalsaRen.Analytics.EmailThreading.Objects;

namespace ZalsaRen.Analytics.EmailThreading.Processing
{
    internal class ParentChildRelationship
    {
        internal readonly Message Parent;
        internal readonly Message Child;

        internal ParentChildRelationship(Message parent, Message child)
        {
            if(parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if(child == null)
            {
                throw new ArgumentNullException("child");
            }
            Parent = parent;
            Child = child;
        }

        public override string ToString()
        {
            // Writes the child's Id first, with an arrow pointing to the parent's Id.
            return string.Format("{0} -> {1}", Child.Id, Parent.Id);
        }
    }
}
