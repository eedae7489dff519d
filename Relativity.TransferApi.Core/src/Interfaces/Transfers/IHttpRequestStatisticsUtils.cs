using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using System;

namespace Relativity.TransferApi.Core.Interfaces.Transfers
{
	internal interface IHttpRequestStatisticsUtils
	{
		/// <summary>
		/// Takes the whole transfer; its CorrelationId matches the key used by
		/// IHttpStatisticsContext.
		/// </summary>
		void CompleteTransferStatistics(ITransfer transfer);
	}
}
