/*
 * Times a block of work. The stopwatch starts in the constructor, and Dispose sends the elapsed
 * milliseconds to the collector as a timer for the bucket, workspace, client domain and workflow.
 * Instances are meant to wrap the timed code in a using statement.
 */
using System;
using System.Diagnostics;

namespace Relativity.Telemetry.MetricsCollection
{
	public class DurationLogger : IDisposable
	{
		private Stopwatch _sw;
		/// <summary>
		/// Per instance: each logger reports to the collector passed to its own constructor.
		/// </summary>
		private IMetricsCollector _collector;
		private string _bucket;
		private Guid _workspaceGuid;
		private Guid _clientDomainGuid;
		private string _workflowID;

		/// <summary>
		/// The shorter overloads fill a missing client domain with Guid.Empty and a missing
		/// workflow ID with string.Empty.
		/// </summary>
		public DurationLogger(IMetricsCollector collector, string bucket, Guid workspaceGuid) : this(collector, bucket, workspaceGuid, Guid.Empty, string.Empty)
		{
		}

		public DurationLogger(IMetricsCollector collector, string bucket, Guid workspaceGuid, string workflowID) : this(collector, bucket, workspaceGuid, Guid.Empty, workflowID)
		{
		}

		public DurationLogger(IMetricsCollector collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid) : this(collector, bucket, workspaceGuid, clientDomainGuid, string.Empty)
		{
		}

		public DurationLogger(IMetricsCollector collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID)
		{
			_workspaceGuid = workspaceGuid;
			_clientDomainGuid = clientDomainGuid;
			_workflowID = workflowID;
			_collector = collector;
			_bucket = bucket;
			_sw = new Stopwatch();
			_sw.Start();
		}

		public void Dispose()
		{
			// Stopping first fixes the reported duration at the moment of disposal. Nothing is
			// reset, so each further Dispose call reports again.
			_sw.Stop();
			_collector.LogTimer(_bucket, _workspaceGuid, _clientDomainGuid, _workflowID, _sw.ElapsedMilliseconds);
		}
	}
}
