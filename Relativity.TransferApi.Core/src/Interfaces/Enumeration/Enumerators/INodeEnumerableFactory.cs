using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Enumeration.Native;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Serilog;
using System.Collections.Generic;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration.Enumerators
{
	internal interface INodeEnumerableFactory
	{
		/// <summary>
		/// The token is passed at creation rather than per item; the returned sequence is
		/// synchronous.
		/// </summary>
		IEnumerable<INode> Create(INode sourceNode, CancellationToken token);
	}
}
