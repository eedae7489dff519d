using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// Collects <see cref="Stopwatch"/> metrics from <see cref="IMetricsManager"/> collector
	/// </summary>
	public class DurationLogger : IDisposable
	{
		/// <summary>
		/// Stopwatch running from construction until Dispose.
		/// </summary>
		private Stopwatch _sw;

		private IMetricsManager _collector;

		/// <summary>
		/// Tags copied at construction and sent unchanged on Dispose.
		/// </summary>
		private string _bucket;
		private Guid _workspaceGuid;
		private Guid _clientDomainGuid;
		private string _workflowID;

		/// <summary>
		/// Instantiates and starts a Stopwatch
		/// </summary>
		public DurationLogger(IMetricsManager collector, string bucket, Guid workspaceGuid) : this(collector, bucket, workspaceGuid, Guid.Empty, string.Empty)
		{
		}

		/// <summary>
		/// Instantiates and starts a Stopwatch
		/// </summary>
		public DurationLogger(IMetricsManager collector, string bucket, Guid workspaceGuid, string workflowID) : this(collector, bucket, workspaceGuid, Guid.Empty, workflowID)
		{
		}

		/// <summary>
		/// Instantiates and starts a Stopwatch
		/// </summary>
		public DurationLogger(IMetricsManager collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid) : this(collector, bucket, workspaceGuid, clientDomainGuid, string.Empty)
		{
		}

		/// <summary>
		/// Instantiates and starts a Stopwatch
		/// </summary>
		public DurationLogger(IMetricsManager collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID)
		{
			_workspaceGuid = workspaceGuid;
			_clientDomainGuid = clientDomainGuid;
			_workflowID = workflowID;
			_collector = collector;
			_bucket = bucket;

			// Timing starts at construction, so create this right before the measured operation.
			_sw = new Stopwatch();
			_sw.Start();
		}


		/// <summary>
		/// Stops the measurement interval and logs the metric as a long value
		/// </summary>
		public void Dispose()
		{
			// Stopped before the call so the logged figure excludes time spent sending it.
			_sw.Stop();

			// Dispose blocks until the collector call finishes, and exceptions from that call
			// surface from Dispose. Task.Run keeps the await off the caller's synchronization
			// context, so the blocking wait cannot deadlock on it. A second Dispose sends the same
			// duration again.
			Task.Run(async () =>
					 await _collector.LogTimerAsLongAsync(_bucket, _workspaceGuid, _clientDomainGuid, _workflowID, _sw.ElapsedMilliseconds))
					.ConfigureAwait(false).GetAwaiter().GetResult();
		}
	}
}
