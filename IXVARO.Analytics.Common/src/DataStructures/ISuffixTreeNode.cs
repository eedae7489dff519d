/*
 * Declares a suffix tree node over elements of T with children, index, length, value list, suffix
 * link, child editing, indexed access and edge lookup by element.
 */
using System.Collections.Generic;

namespace IXVARO.Analytics.Common.DataStructures
{
    public interface ISuffixTreeNode<T>
    {
        IEnumerable<ISuffixTreeNode<T>> Children { get; }
        int Index { get; }
        int Length { get; }
        IList<T> Value { get; }
        ISuffixTreeNode<T> SuffixLink { get; }

        void AddChild(ISuffixTreeNode<T> node);
        void RemoveChild(ISuffixTreeNode<T> node);

        bool StartsWith(T c);
        InternalNode<T> FindEdge(T c);
        T this[int offset] { get; }
    }
}
