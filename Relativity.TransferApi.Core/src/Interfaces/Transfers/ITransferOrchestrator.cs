using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using System.Collections.Generic;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Enumeration;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Producers;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Utility;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Observable twice, for TransferResult and for EnumerationResult; a Subscribe call with a
	/// lambda cannot infer which, so name the type or cast to pick one.
	/// </summary>
	internal interface ITransferOrchestrator : IDisposable, IObservable<TransferResult>, IObservable<Relativity.TransferApi.Core.Enumeration.Dto.EnumerationResult>
	{
		/// <summary>
		/// Returns the TransferResult type, not the RawTransferResult of ITransferEngine.
		/// </summary>
		Task<TransferResult> ExecuteTransferAsync(ITransfer transfer, CancellationToken cancellationToken);
	}
}
