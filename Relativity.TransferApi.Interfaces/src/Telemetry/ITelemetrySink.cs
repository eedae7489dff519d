namespace Relativity.TransferApi.Interfaces.Telemetry
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Threading.Tasks;

	/// <summary>
	/// Represents an interface of a telemetry sink that provides methods to send telemetry data to a telemetry system.
	/// </summary>
	[SuppressMessage("Naming", "CA1711:****", Justification = "It is not collection")]
	[SuppressMessage("Design", "CA2215:Dispose methods should call base class dispose", Justification = "It is interface")]
	public interface ITelemetrySink : IDisposable
	{
		/// <summary>
		/// Sends event to telemetry subsystem.
		/// </summary>
		/// <param name="telemetryEvent">
		/// Telemetry event to send.
		/// </param>
		/// <returns>
		/// Task that represents an asynchronous operation.
		/// </returns>
		Task SendEventAsync(ITelemetryEvent telemetryEvent);

		/// <summary>
		/// Sends a list of metrics to telemetry subsystem.
		/// </summary>
		/// <param name="metrics">
		/// a list of <see cref="ITelemetryMetric"/>.
		/// </param>
		/// <returns>
		/// Task that represents an asynchronous operation.
		/// </returns>
		Task SendMetricsAsync(IEnumerable<ITelemetryMetric> metrics);
	}
}
