/*
 * Keeps a tree of similarity clusters in which each node holds a byte score, its own document IDs
 * and its child nodes. The child collection accepts only nodes whose score is strictly higher than
 * the owning node's score, and it sets each accepted child's Parent to the owner. As a result,
 * scores rise going down the tree. Ancestors walks up through Parent links, while AllDocuments and
 * ContainsInSubtree recurse down through Children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;

namespace ZalsaRen.Analytics.NearDuplicate.Clusters
{
    /// <summary>
    /// Represents a cluster of similarity among a set of documents, and at a certain threshold. This is used in computation
    /// of family groups, by storing relationships in a tree-like structure.
    /// </summary>
    [DebuggerDisplay("ClusterTreeNode Score={Score}, {Documents.Count} docs, {Children.Count} children")]
    internal class ClusterTreeNode
    {

        /// <summary>
        /// Gets the similarity score of this cluster.
        /// </summary>
        internal byte Score { get; set; }

        /// <summary>
        /// Gets all the documents included in this cluster.
        /// </summary>
        internal DocumentCollection Documents { get; private set; }

        /// <summary>
        /// Gets all the children nested in this cluster.
        /// </summary>
        internal ClusterTreeNodeCollection Children { get; private set; }

        /// <summary>
        /// Gets the immediate ancestor of this cluster.
        /// </summary>
        public ClusterTreeNode Parent { get; internal set; }

        /// <summary>
        /// Lazily yields this node first and then each Parent until a null is reached. Because each
        /// child outscores its parent, scores strictly fall along the sequence; for example, a
        /// grandchild at 90 yields 90, then 85, then 70.
        /// </summary>
        internal IEnumerable<ClusterTreeNode> Ancestors
        {
            get
            {
                ClusterTreeNode curNode = this;
                while (curNode != null)
                {
                    yield return curNode;
                    curNode = curNode.Parent;
                }
            }
        }

        internal IEnumerable<int> AllDocuments => PostorderTraversal();

        /// <summary>
        /// The child collection is bound to this node, so every insertion is checked against this
        /// node's current Score.
        /// </summary>
        internal ClusterTreeNode(byte score)
        {
            Score = score;
            Documents = new DocumentCollection();
            Children = new ClusterTreeNodeCollection(this);
        }

        internal ClusterTreeNode(byte score, IEnumerable<int> docs)
            : this(score)
        {
            Documents.AddRange(docs);
        }

        /// <summary>
        /// The cast selects the sequence constructor; without it, the call would bind back to this
        /// params overload.
        /// </summary>
        internal ClusterTreeNode(byte score, params int[] docs)
            : this(score, (IEnumerable<int>)docs)
        {
        }

        /// <summary>
        /// Checks this node's own documents before recursing into each child, and returns on the
        /// first match found anywhere in the subtree.
        /// </summary>
        internal bool ContainsInSubtree(int docID)
        {
            if (Documents.Contains(docID)) return true;
            foreach (var child in Children)
            {
                if (child.ContainsInSubtree(docID)) return true;
            }
            return false;
        }

        /// <summary>
        /// Recurses through each child's AllDocuments before yielding this node's own documents. A
        /// node holding {1} with one child holding {2, 3} yields 2, 3, 1. Duplicate IDs are not
        /// removed.
        /// </summary>
        internal IEnumerable<int> PostorderTraversal()
        {
            foreach (var child in Children)
            {
                foreach (var item in child.AllDocuments)
                {
                    yield return item;
                }
            }

            foreach (var doc in Documents)
            {
                yield return doc;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "[ClusterTreeNode Score={0}, {1} docs, {2} children]", Score, Documents.Count, Children.Count);
        }

        #region Nested Classes

        /// <summary>
        /// Allows duplicate IDs, and AddRange adds each ID through Add in the order given.
        /// </summary>
        internal class DocumentCollection : Collection<int>
        {
            internal void AddRange(IEnumerable<int> docIDs)
            {
                foreach (int docID in docIDs) this.Add(docID);
            }
        }

        internal class ClusterTreeNodeCollection : Collection<ClusterTreeNode>
        {
            private ClusterTreeNode _node;

            internal ClusterTreeNodeCollection(ClusterTreeNode node)
            {
                _node = node;
            }

            /// <summary>
            /// Add and Insert both pass through here. A child whose score is equal to or below the
            /// owner's score, such as 80 under 80, throws before the collection or the child is
            /// modified.
            /// </summary>
            protected override void InsertItem(int index, ClusterTreeNode item)
            {
                if (item.Score <= _node.Score) throw new InvalidOperationException("Children must have higher score than parent.");
                item.Parent = _node;
                base.InsertItem(index, item);
            }

            /// <summary>
            /// An indexer replacement follows the same score rule and sets the new item's Parent.
            /// </summary>
            protected override void SetItem(int index, ClusterTreeNode item)
            {
                if (item.Score <= _node.Score) throw new InvalidOperationException("Children must have higher score than parent.");
                item.Parent = _node;
                base.SetItem(index, item);
            }

            /// <summary>
            /// Each node goes through Add and is validated on its own, so a throw partway through
            /// leaves the earlier nodes in place.
            /// </summary>
            internal void AddRange(IEnumerable<ClusterTreeNode> nodes)
            {
                foreach (var node in nodes) this.Add(node);
            }
        }

        #endregion Nested Classes

    }
}
