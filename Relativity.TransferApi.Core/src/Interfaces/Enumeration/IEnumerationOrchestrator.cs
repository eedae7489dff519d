using Dasync.Collections;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IEnumerationOrchestrator
	{
		IAsyncEnumerable<INode> LazyEnumerate(IEnumerable<INode> sourceNodes, CancellationToken token);
		/// <summary>
		/// Returns only a Task and no nodes; use LazyEnumerate to receive them.
		/// </summary>
		Task ExecuteEnumerateAsync(IEnumerable<INode> sourceNodes, CancellationToken token);
	}
}
