using Relativity.TransferApi.Interfaces.Telemetry;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Core.Telemetry.Metrics.Export;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export
{
	internal interface ITelemetryMetricObserver : IDisposable
	{
		/// <summary>
		/// Same call as ITelemetryInstrument.ObserveAsync, but the observer is disposable and its
		/// owner disposes it.
		/// </summary>
		Task ObserveAsync(ITelemetryMetric metric);
	}
}
