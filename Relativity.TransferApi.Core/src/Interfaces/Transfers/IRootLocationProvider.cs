using Relativity.TransferApi.Core.Transfers;
using Relativity.DataTransfer.Nodes;
using System.Collections.Generic;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface IRootLocationProvider
	{
		/// <summary>
		/// source may hold many nodes, destination is a single one.
		/// </summary>
		string GetRootLocation(IEnumerable<INode> source, INode destination, TransferDirection direction);
	}
}
