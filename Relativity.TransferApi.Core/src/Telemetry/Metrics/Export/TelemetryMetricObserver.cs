/*
 * Routes each incoming metric to one gauge per metric name, creating the gauge through the factory
 * on the first sighting and feeding it every later value.
 */
namespace Relativity.TransferApi.Core.Telemetry.Metrics.Export
{
	using System;
	using System.Collections.Concurrent;
	using System.Threading.Tasks;

	using global::Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export;
	using global::Relativity.TransferApi.Interfaces.Telemetry;

	internal class TelemetryMetricObserver : ITelemetryMetricObserver
	{
		private readonly IInstrumentFactory _instrumentFactory;
		private readonly ConcurrentDictionary<string, ITelemetryInstrument> _instruments = new ConcurrentDictionary<string, ITelemetryInstrument>();

		public TelemetryMetricObserver(IInstrumentFactory instrumentFactory)
		{
			_instrumentFactory = instrumentFactory;
		}

		public async Task ObserveAsync(ITelemetryMetric metric)
		{
			// GetOrAdd keys on the name, so later metrics reuse the first gauge; under a race the
			// factory can run more than once, but only one gauge is stored.
			var instrument = _instruments.GetOrAdd(metric.Name, name => _instrumentFactory.CreateObservableGauge(metric));
			await instrument.ObserveAsync(metric).ConfigureAwait(false);
		}

		public void Dispose()
		{
			_instrumentFactory.Dispose();
		}
	}
}
