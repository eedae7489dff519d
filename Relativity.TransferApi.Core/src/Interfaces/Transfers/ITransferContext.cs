using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Collections.Generic;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	/// <summary>
	/// Observable for progress and disposable; reports for each item feed it.
	/// </summary>
	internal interface ITransferContext : IObservable<Relativity.TransferApi.Core.Interfaces.Dto.TransferProgress>, IDisposable
	{
		Task<RawTransferResult> GetResultAsync();
		Task ReportTransferredAsync(IReadOnlyReference source, IReadOnlyReference destination);
		/// <summary>
		/// Failed and skipped items carry the exception; transferred items do not.
		/// </summary>
		Task ReportFailedAsync(IReadOnlyReference source, IReadOnlyReference destination, Exception exception);
		Task ReportSkippedAsync(IReadOnlyReference source, IReadOnlyReference destination, Exception exception);
		/// <summary>
		/// Complete and OnError are synchronous, unlike the reports.
		/// </summary>
		void Complete();
		void OnError(Exception exception);
	}
}
