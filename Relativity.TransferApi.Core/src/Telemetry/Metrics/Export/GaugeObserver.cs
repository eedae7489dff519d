namespace Relativity.TransferApi.Core.Telemetry.Metrics.Export
{
	using System.Diagnostics;
	using System.Diagnostics.Metrics;
	using System.Threading.Tasks;

	using Relativity.TransferApi.Core.Interfaces.Telemetry.Metrics.Export;
	using Relativity.TransferApi.Interfaces.Telemetry;

	/// <summary>
	/// Special type of meter that observes telemetry metric at specific time by sending a measurement from observable gauge.
	/// </summary>
	internal class GaugeObserver : ITelemetryInstrument
	{
		/// <summary>
		/// Holds only the latest metric for this name; each gauge callback reports that value, so
		/// earlier values between collections are never exported.
		/// </summary>
		private ITelemetryMetric _current;

		/// <summary>
		/// Initializes a new instance of the <see cref="GaugeObserver"/> class.
		/// </summary>
		/// <param name="meter">Meter that is creating instrument.</param>
		/// <param name="firstOccurrence">First occurrence of a metric that is being observed.</param>
		public GaugeObserver(Meter meter, ITelemetryItem firstOccurrence) => meter.CreateObservableGauge(
			firstOccurrence.Name,
			() => CreateMeasurement(_current.Value, _current));

		/// <summary>
		/// Only swaps the held metric and completes at once; the value is read later, when the
		/// meter collects the gauge.
		/// </summary>
		public Task ObserveAsync(ITelemetryMetric metric)
		{
			_current = metric;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Tags each measurement with the correlation id as "job.id", so series from different jobs
		/// sharing one gauge name stay apart.
		/// </summary>
		private static Measurement<double> CreateMeasurement(double value, ITelemetryItem metric)
		{
			var tags = new TagList
			{
				{ "job.id", metric.CorrelationId.ToString() },
			};

			return new Measurement<double>(value, tags: tags);
		}
	}
}
