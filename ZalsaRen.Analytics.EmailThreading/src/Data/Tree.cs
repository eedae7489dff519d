/*
 * Walks trees depth-first in pre-order and supplies an immutable node type. Both Traversal
 * overloads pop the head of an OrderedPair stack, yield its value and push its children. The
 * traversal is lazy and advances only as it is enumerated.
 */
namespace ZalsaRen.Analytics.EmailThreading.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Depth-first traversal extensions for trees
    /// </summary>
    public static class TreeExtensions
    {
        public static IEnumerable<T> Traversal<T>(this ITree<T> tree)
        {
            var stack = OrderedPair<ITree<T>>.Empty.Cons(tree);

            while (!stack.IsEmpty)
            {
                var current = stack.Head;
                stack = stack.Tail;
                yield return current.Value;

                if (!current.IsTerminal)
                {
                    // Children are pushed in reverse so the first child becomes the new head; for
                    // root A with children B and C, and D under B, the order is A, B, D, C.
                    foreach (var child in current.Children.Reverse())
                    {
                        stack = stack.Cons(child);
                    }
                }
            }
        }

        public static IEnumerable<T> Traversal<T>(this ITree<T> tree, Comparison<T> comparison)
        {
            var stack = OrderedPair<ITree<T>>.Empty.Cons(tree);

            while (!stack.IsEmpty)
            {
                var current = stack.Head;
                stack = stack.Tail;
                yield return current.Value;

                if (!current.IsTerminal)
                {
                    var children = current.Children.ToList();
                    // Children are visited in ascending order of comparison; List.Sort is
                    // unstable, so children that compare equal may come out in any order.
                    children.Sort((x, y) => comparison(x.Value, y.Value));

                    foreach (var child in children.AsEnumerable().Reverse())
                    {
                        stack = stack.Cons(child);
                    }
                }
            }
        }
    }

    internal class Tree<T> : ITree<T>
    {
        private readonly T _value;
        private readonly ITree<T>[] _children;

        public bool IsTerminal
        {
            get { return Children == null || !Children.Any(); }
        }

        public IEnumerable<ITree<T>> Children
        {
            get { return _children.AsEnumerable(); }
        }

        public T Value
        {
            get { return _value; }
        }

        public Tree(T value, IEnumerable<ITree<T>> children)
        {
            _value = value;
            // Children are copied into an array, so later changes to the passed sequence don't
            // reach the node; null becomes an empty array, which makes IsTerminal true.
            _children = children != null ? children.ToArray() : new ITree<T>[0];
        }
    }
}
