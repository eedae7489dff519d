using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Polly;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Nodes;
using Relativity.TransferApi.Core.Properties;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	/// <summary>
	/// Lists the nodes held under a remote node.
	/// </summary>
	internal interface IRemoteFileSystem
	{
		/// <summary>
		/// Despite the name, this returns the sequence itself, not an enumerator; read it with
		/// await foreach, one awaited node at a time.
		/// </summary>
		IAsyncEnumerable<INode> GetAsyncEnumerator(INode nodeToEnumerate, CancellationToken cancellationToken);
	}
}
