using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Threading;
using System.Threading.Tasks;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Relativity.TransferApi.Interfaces.Dto;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting
{
	/// <summary>
	/// Logging for the aggregator. Each method covers one outcome, from reporting errors to the
	/// final item totals.
	/// </summary>
	internal interface IProgressAggregatorLogger
	{
		void LogStatisticsError(Exception exception);
		/// <summary>
		/// The progress item is passed along so the item whose report failed can be named in the
		/// log.
		/// </summary>
		void LogItemReportingError(Exception exception, TransferProgress transferProgress);
		/// <summary>
		/// The reason is supplied by the caller.
		/// </summary>
		void LogItemNotTransferred(TransferElementState transferElementState, string reason);
		/// <summary>
		/// Final counts, kept apart as succeeded, failed and skipped items.
		/// </summary>
		void LogTotalNumberOfItems(long succeededItemsCount, long failedItemsCount, long skippedItemsCount);
	}
}
