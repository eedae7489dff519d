// Stand-in for the telemetry data contracts (Relativity.Services.DataContracts.DTOs.MetricsCollection):
// the kinds of metric and the stores a metric is meant for.
namespace Relativity.Services.DataContracts.DTOs.MetricsCollection
{
	public enum MetricTypes
	{
		Counter,
		Gauge,
		Timer,
		Histogram,
		Meter,
		Set,
		PointInTimeString,
		PointInTimeInteger,
		PointInTimeFloat
	}

	public enum MetricTargets
	{
		APM,
		SUM,
		APMandSUM,
		All,
		InfluxDB,
		Timer
	}
}
