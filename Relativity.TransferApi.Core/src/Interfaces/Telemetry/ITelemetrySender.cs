using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Logging;
using Relativity.TransferApi.Core.Telemetry;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry
{
	internal interface ITelemetrySender
	{
		/// <summary>
		/// Metrics are sent as a batch; events one at a time.
		/// </summary>
		Task SendMetricsAsync(IEnumerable<TransferApi.Interfaces.Telemetry.ITelemetryMetric> metrics);
		Task SendEventAsync(TransferApi.Interfaces.Telemetry.ITelemetryEvent telemetryEvent);
	}
}
