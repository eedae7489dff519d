using Relativity.TransferApi.Core.Interfaces.Dto;
using Relativity.TransferApi.Core.Enumeration.Dto;
using Relativity.TransferApi.Core.Dto;
using Relativity.TransferApi.Core.Transfers;
using Relativity.TransferApi.Interfaces;
using Relativity.TransferApi.Interfaces.Dto;
using Relativity.DataTransfer.Nodes;
using Relativity.TransferApi.Core.Interfaces.Enumeration;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Interfaces.Transfers.ProgressReporting;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Interfaces.QualityCheck;
using Nito.AsyncEx;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Extensions;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Jobs;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface ITelemetryJob
	{
		/// <summary>
		/// Returns nothing, so failures of the running job can only be seen through the task
		/// StopAsync returns; always await StopAsync to end a started job.
		/// </summary>
		void Start();
		Task StopAsync();
	}
}
