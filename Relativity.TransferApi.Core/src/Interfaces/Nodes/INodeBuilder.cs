using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Core.Nodes
{
	/// <summary>
	/// Second builder step of a remote node: the path below the context's root, then the node.
	/// </summary>
	public interface INodeBuilder
	{
		INodeBuilder WithRelativePath(string relativePath);

		IDirectory CreateDirectory();

		IFile CreateFile();
	}
}
