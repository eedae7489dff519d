namespace Relativity.TransferApi.Interfaces.Telemetry
{
	/// <summary>
	/// Represents an interface of a telemetry metric which is used to simulate a telemetry metric.
	/// </summary>
	/// <remarks>
	/// Metrics are statistical calculations that are performed against collected data in telemetry sink
	/// software such as Application Insights.
	/// The calculations happen after the data is reduced, macro statistics and roll-ups can be performed
	/// for reports (for example, average transfer speed, average time to execute http request).
	/// </remarks>
	public interface ITelemetryMetric : ITelemetryItem
	{
		/// <summary>
		/// Gets the value of the metric.
		/// </summary>
		double Value { get; }
	}
}
