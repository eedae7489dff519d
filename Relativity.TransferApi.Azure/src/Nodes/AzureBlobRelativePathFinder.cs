using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Azure.Interfaces.Cloud.Adapters.DataLake;
using Relativity.TransferApi.Core.Interfaces.Nodes;
using Relativity.TransferApi.Core.Nodes;

namespace Relativity.TransferApi.Azure.Nodes
{
	/// <summary>
	/// Gives the path of a node below a root node, written in the path format of its adapter
	/// (storage or local separators, no leading separator).
	/// </summary>
	internal class AzureBlobRelativePathFinder : IRelativePathFinder
	{
		private readonly INodeToPathFormatAdapter _nodeToPathFormatAdapter;

		public AzureBlobRelativePathFinder(INodeToPathFormatAdapter nodeToPathFormatAdapter)
		{
			_nodeToPathFormatAdapter = nodeToPathFormatAdapter;
		}

		public string GetRelativePath(INode root, INode node)
		{
			// A node that is the root itself, or not below it, has no relative path.
			if (node.Equals(root))
			{
				return string.Empty;
			}

			string relativePath = root.FindRelativePath(node);
			return relativePath == null ? string.Empty : _nodeToPathFormatAdapter.Adapt(relativePath);
		}
	}
}
