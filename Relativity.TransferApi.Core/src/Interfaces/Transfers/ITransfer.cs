using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Progress is read by subscribing; the result comes from ExecuteAsync. Disposable, so its
	/// owner disposes it after the run.
	/// </summary>
	internal interface ITransfer : IDisposable, IObservable<TransferProgress>
	{
		Guid CorrelationId { get; }
		TransferDirection Direction { get; }
		TransferObjectType ObjectType { get; }
		/// <summary>
		/// A sequence even when a single file is sent; Destination is always one node.
		/// </summary>
		IEnumerable<INode> Source { get; }
		INode Destination { get; }
		TransferOptions Configuration { get; }
		/// <summary>
		/// RawTransferResult is what IResultVerificationStrategyManager weighs against the
		/// enumeration result.
		/// </summary>
		Task<RawTransferResult> ExecuteAsync(CancellationToken cancellationToken);
	}
}
