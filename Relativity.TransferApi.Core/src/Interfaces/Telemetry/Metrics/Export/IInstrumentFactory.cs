using System;
using Relativity.TransferApi.Core;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Core.Telemetry;
using Relativity.TransferApi.Core.Telemetry.Metrics;
using Relativity.TransferApi.Core.Telemetry.Metrics.Export;
using Relativity.TransferApi.Interfaces.Telemetry;
using Serilog;
using System.Diagnostics;
using System.Diagnostics.Metrics;

namespace Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export
{
	/// <summary>
	/// Disposable: its owner disposes it. Each metric gets an observable gauge through
	/// CreateObservableGauge.
	/// </summary>
	internal interface IInstrumentFactory : IDisposable
	{
		ITelemetryInstrument CreateObservableGauge(ITelemetryMetric metric);
	}
}
