using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics;
using Relativity.TransferApi.Core.Interfaces.Transfers;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Utility;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface ITelemetryEngine
	{
		Task StartAsync(ITransfer transfer);
		void Register(ITelemetryJob telemetryJob);
		/// <summary>
		/// Takes no transfer, so it ends whatever StartAsync began.
		/// </summary>
		Task StopAsync();
	}
}
