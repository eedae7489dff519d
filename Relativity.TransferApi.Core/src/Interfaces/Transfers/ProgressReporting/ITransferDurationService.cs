using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting
{
	internal interface ITransferDurationService
	{
		/// <summary>
		/// Either end may be unset, since both are nullable.
		/// </summary>
		TimeSpan CalculateElapsed(DateTime? startTime, DateTime? endTime);
	}
}
