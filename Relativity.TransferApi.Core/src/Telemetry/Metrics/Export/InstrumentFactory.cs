using System.Diagnostics;
using System.Diagnostics.Metrics;

using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export;
using Relativity.TransferApi.Core.Interfaces.Utility;
using Relativity.TransferApi.Interfaces.Telemetry;

using Serilog;

namespace Relativity.TransferApi.Core.Telemetry.Metrics.Export
{
	/// <summary>
	/// Factory that creates telemetry instruments:
	/// e.g. <see cref="GaugeObserver"/> - a special observable gauge that records and holds metric value until a new one is received.
	/// </summary>
	internal class InstrumentFactory : IInstrumentFactory
	{
		private readonly Meter _meter;

		/// <summary>
		/// Initializes a new instance of the <see cref="InstrumentFactory"/> class.
		/// </summary>
		public InstrumentFactory(IAssemblyInfoProvider assemblyInfoProvider, ILogger logger)
		{
			var version = assemblyInfoProvider.Version.ToString();
			// One meter per factory; every gauge it creates shares this meter name and the
			// assembly version, and disposing the factory ends them all.
			_meter = new Meter("transfer-api-azure", version);
			logger.Debug("Telemetry meter " + _meter.Name + "/" + _meter.Version + " created.");
		}

		public ITelemetryInstrument CreateObservableGauge(ITelemetryMetric metric)
			=> new GaugeObserver(_meter, metric);

		public void Dispose()
		{
			// Disposing the meter stops collection of every gauge created through this factory.
			_meter?.Dispose();
		}
	}
}
