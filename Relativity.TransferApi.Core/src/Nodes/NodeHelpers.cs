using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Relativity.DataTransfer.Nodes;
using Relativity.DataTransfer.Nodes.PathConversion;
using Relativity.TransferApi.Core.Interfaces.Enumeration;

namespace Relativity.TransferApi.Core.Nodes
{
	internal static class NodeHelpers
	{
		internal static Stack<string> ChopToSegments(this INode node, CancellationToken cancellationToken)
		{
			var nodeSegments = new Stack<string>();
			if (node == null)
			{
				return nodeSegments;
			}

			// Walks up until a drive is reached; the drive's own name is never pushed. Because
			// this is a stack, popping gives segments from the top down.
			for (INode current = node; !current.IsDrive(); current = current.Parent)
			{
				cancellationToken.ThrowIfCancellationRequested();

				nodeSegments.Push(current.Name);
			}

			return nodeSegments;
		}

		/// <summary>
		/// Finds a relative path based on supplied nodes
		/// </summary>
		/// <param name="rootNode">The root node from which a relative path should be found.</param>
		/// <param name="node">The node which should be included in relative path.</param>
		/// <remarks>
		/// The relative path does not contain a name of root node itself.
		/// </remarks>
		/// <returns>
		/// A relative path based on supplied nodes
		/// e.g. rootNode=/home/user/base, node=/home/user/base/relative/path
		/// relative path = relative/path.
		/// </returns>
		public static string FindRelativePath(this INode rootNode, INode node)
		{
			if (!rootNode.Context.Equals(node.Context))
			{
				throw new ArgumentException("Nodes come from different contexts - it can be impossible to determine a relative path between them", nameof(node));
			}

			INode current = node;
			// Starts from the node's own name, and each step prepends the parent name plus a
			// separator. For example, root /a with node /a/b/c gives "b/c".
			var builder = new StringBuilder(current.Name);

			while (current?.Parent != null && !current.Parent.Equals(rootNode))
			{
				builder.Insert(0, $"{current.Parent.Name}{PathConstants.DirectorySeparatorAsString}");
				current = current.Parent;
			}

			// An empty builder means the node's name is empty, and that returns an empty string.
			if (builder.Length == 0)
			{
				return string.Empty;
			}

			// The walk ran out of parents without reaching rootNode, so the node is not under it
			// and null is returned.
			if (current?.Parent == null)
			{
				return null;
			}

			return builder.ToString();
		}

		public static bool IsEmpty(this INodeContext context)
		{
			return string.IsNullOrEmpty(context.FileshareName)
			       && string.IsNullOrEmpty(context.FilesharePath);
		}

		/// <summary>
		/// Determines whether the specified node is empty directory.
		/// </summary>
		/// <param name="inputNode">The input node to be checked.</param>
		/// <returns><see langword="true"/> when the node represents empty directory. Otherwise, <see langword="false"/>.</returns>
		public static bool IsEmptyDirectory(this INode inputNode)
		{
			return inputNode is IExtendedDirectory extendedDirectory && extendedDirectory.IsEmpty;
		}
	}
}
