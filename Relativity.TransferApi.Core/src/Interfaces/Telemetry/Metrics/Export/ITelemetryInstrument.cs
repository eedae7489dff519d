using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Core.Telemetry.Metrics.Export;
using Relativity.TransferApi.Interfaces.Telemetry;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export
{
	internal interface ITelemetryInstrument
	{
		/// <summary>
		/// Passes one metric to the instrument that IInstrumentFactory made for it.
		/// </summary>
		Task ObserveAsync(ITelemetryMetric metric);
	}
}
