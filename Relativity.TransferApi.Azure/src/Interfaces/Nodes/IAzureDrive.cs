using Relativity.DataTransfer.Nodes;

namespace Relativity.TransferApi.Azure.Interfaces.Nodes
{
	/// <summary>
	/// The drive of a storage node: the container, at the top of every path in it.
	/// </summary>
	internal interface IAzureDrive : IDrive
	{
	}
}
