using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Core.Interfaces.Nodes
{
	/// <summary>
	/// Gives the path of a node relative to a root node above it.
	/// </summary>
	internal interface IRelativePathFinder
	{
		string GetRelativePath(INode root, INode node);
	}
}
