using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Telemetry;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using System.Collections.Generic;
using System.Threading.Tasks;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Core.Transfers.ProgressReporting;
using Serilog;
using System;
using System.Reactive.Linq;
using System.Threading;

namespace Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting
{
	internal interface IAverageTransferRateCalculator
	{
		/// <summary>
		/// Average rate over the whole run so far. ICurrentTransferRateCalculationStrategy instead
		/// compares against the previous statistics to get the recent rate.
		/// </summary>
		double CalculateAverageRate(double elapsedSeconds, long bytesTransferred);
	}
}
