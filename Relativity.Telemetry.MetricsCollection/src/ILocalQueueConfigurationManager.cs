using System;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;

namespace Relativity.Telemetry.MetricsCollection
{
	/// <summary>
	/// Supplies queue settings and refreshes them on an interval, so values read from it can change
	/// during the queue's lifetime.
	/// </summary>
	public interface ILocalQueueConfigurationManager : IDisposable
	{
		/// <summary>
		/// Get/set for the update interval (if it is not too verbose). 
		/// Here we should use it just in case
		/// </summary>
		TimeSpan UpdateConfigurationInterval { get; set; }

		/// <summary>
		/// Client flushes metrics to the server periodically.
		/// </summary>
		int FlushTimeout { get; }
		
		/// <summary> Metrics Regulator. Regulator controls what metrics should be consumed by queue (in case if at some point we get more metrics than need. Some people might consider it as customer-based metrics selection</summary>
		MetricsRegulator Regulator { get; }

		/// <summary>
		/// Batch size is used to split package into batches that will be sent to the server indepenently.
		/// It will split package into smaller ones if the package size is more than batch size.
		/// </summary>
		int BatchSize { get; }

		/// <summary>
		/// Called when the flush timeout is changed.
		/// </summary>
		event EventHandler FlushTimeoutChanged;
	}
}
