using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System;
using System.Collections.Generic;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Transfers;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface ITransferEngine
	{
		/// <summary>
		/// Returns the raw result; the TransferResult that clients get comes from ITransferExecutor
		/// and ITransferOrchestrator, which return that type.
		/// </summary>
		Task<RawTransferResult> ExecuteTransferAsync(ITransfer transfer, CancellationToken cancellationToken);
	}
}
