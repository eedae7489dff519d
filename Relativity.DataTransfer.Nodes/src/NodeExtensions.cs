/*
 * Type checks on nodes, plus an ordering that grades each node by the first interface it
 * implements, in the order file, directory, drive, root. Those grades run from 1 to 4.
 */
using System;
using Relativity.DataTransfer.Nodes.Internal;

namespace Relativity.DataTransfer.Nodes
{
    public static class NodeExtensions
    {
        public static bool IsRoot(this INode node)
        {
            bool isRoot = IsOfType<IRoot>(node);
            return isRoot;
        }

        public static bool IsDrive(this INode node)
        {
            bool isDrive = IsOfType<IDrive>(node);
            return isDrive;
        }

        public static bool IsDirectory(this INode node)
        {
            bool isDirectory = IsOfType<IDirectory>(node);
            return isDirectory;
        }

        public static bool IsFile(this INode node)
        {
            bool isFile = IsOfType<IFile>(node);
            return isFile;
        }

        /// <summary>
        /// Returns the other node's grade minus this node's grade. For example, comparing a file
        /// (1) with a root (4) gives 3, and nodes with the same grade give 0.
        /// </summary>
        public static int CompareTo(this INode thisNode, INode otherNode)
        {
            int thisTreeDepth = GradeNode(thisNode);
            int otherTreeDepth = GradeNode(otherNode);
            return otherTreeDepth - thisTreeDepth;
        }

        private static bool IsOfType<T>(INode node)
        {
            return node is T;
        }

        /// <summary>
        /// The checks run in this order and the first match wins, so a node implementing several of
        /// these interfaces gets the lowest matching grade. A node implementing none of them throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static int GradeNode(INode node)
        {
            if (IsOfType<IFile>(node))
            {
                return 1;
            }

            if (IsOfType<IDirectory>(node))
            {
                return 2;
            }

            if (IsOfType<IDrive>(node))
            {
                return 3;
            }

            if (IsOfType<IRoot>(node))
            {
                return 4;
            }

            throw new ArgumentOutOfRangeException(nameof(node));
        }
    }
}
