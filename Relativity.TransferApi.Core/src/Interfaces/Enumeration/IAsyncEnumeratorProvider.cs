using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.AsyncPipeline;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Enumeration.Adapters;
using Relativity.TransferApi.Core.Enumeration.Enumerators;
using Relativity.TransferApi.Core.Enumeration.Operators;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Exceptions;
using Relativity.TransferApi.Interfaces.Exceptions.Authentication;
using Relativity.TransferApi.Interfaces.Policies;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Enumeration
{
	internal interface IAsyncEnumeratorProvider
	{
		/// <summary>
		/// Takes a synchronous node sequence and gives an async enumerator; the token comes here
		/// because IAsyncEnumerator.MoveNextAsync takes none. The enumerator is IAsyncDisposable,
		/// so its reader should await DisposeAsync.
		/// </summary>
		IAsyncEnumerator<INode> GetAsyncEnumerator(IEnumerable<INode> nodes, CancellationToken token);
	}
}
