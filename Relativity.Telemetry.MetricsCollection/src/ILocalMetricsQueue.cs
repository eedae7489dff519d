using System;
using System.Diagnostics.CodeAnalysis;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// Buffers metrics locally and sends them to the server in batches; it is disposable, so the
	/// owner must dispose it to release whatever the implementation holds.
	/// </summary>
	public interface ILocalMetricsQueue : IDisposable
	{
		/// <summary>
		/// Client flushes metrics to the server periodically.
		/// The idea is that we should wait while client is collecting the data to send to the server.
		/// After timeout is passed, regardless of queue state, client should send the package to the server (even if it is empty).
		/// </summary>
		int FlushTimeout { get; }

		/// <summary>
		/// Batch size is used to split package into batches that will be sent to the server indepenently.
		/// It will split package into smaller ones if the package size is more than batch size.
		/// </summary>
		int BatchSize { get; }

		/// <summary>
		/// This particular instance of MetricsRegulator is constructed once per configuration. 
		/// It contains simple and queryable data. Future telemetry points can be filtered using these data
		/// before promoting them to a Metric DTO
		/// </summary>
		MetricsRegulator SUMRegulator { get; }

		/// <summary>
		/// This particular instance of MetricsRegulator is constructed once per configuration. 
		/// It contains simple and queryable data. Future telemetry points can be filtered using these data
		/// before promoting them to a Metric DTO
		/// </summary>
		MetricsRegulator APMRegulator { get; }

		/// <summary>
		/// Reports whether Start has been called without a matching Stop.
		/// </summary>
		bool IsStarted { get; }

		void Start();

		void Stop();

		/// <summary>
		/// The whitelist flag is passed on each call, so callers choose per metric whether
		/// regulator filtering applies.
		/// </summary>
		void LogMetric(Metric metric, bool isWhiteListEnabled);
	}
}
