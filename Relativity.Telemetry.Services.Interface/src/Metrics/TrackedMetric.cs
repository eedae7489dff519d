using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Telemetry.Services.Interface;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// A lightweight object used by the <see cref="IMetricsManager"/> <see cref="MetricsExtensions.StartTimer(IMetricsManager, string, Guid, Guid, string)"/> and <see cref="MetricsExtensions.EndTimer"/> methods.
	/// </summary>
	public class TrackedMetric
	{
		/// <summary>
		/// One registry shared by every caller in the process, keyed by CreateMetricIdentifier ids.
		/// </summary>
		private static ConcurrentDictionary<string, TrackedMetric> _trackedMetrics;

		/// <summary>
		/// Returns a list of Tracked Metrics
		/// </summary>
		public static ConcurrentDictionary<string, TrackedMetric> TrackedMetrics =>
			_trackedMetrics ?? (_trackedMetrics = new ConcurrentDictionary<string, TrackedMetric>());

		/// <summary>
		/// The bucket the metric will be logged to (upon <see cref="MetricsExtensions.EndTimer"/>)
		/// </summary>
		public readonly string Bucket;
		public readonly Guid WorkspaceGuid;
		public readonly Guid ClientDomainGuid;
		public readonly string WorkflowID;
		public readonly MetricTargets MetricTarget;

		/// <summary>
		/// The <see cref="Stopwatch"/> used to measure elapsed time upon <see cref="MetricsExtensions.EndTimer"/> event
		/// </summary>
		public readonly Stopwatch Stopwatch;


		/// <summary>
		/// The stopwatch starts here, and client domain defaults to Guid.Empty.
		/// </summary>
		public TrackedMetric(string bucket, Guid workspaceGuid, string workflowID) : this(bucket, workspaceGuid, Guid.Empty, workflowID, Stopwatch.StartNew())
		{}

		public TrackedMetric(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID) : this(bucket, workspaceGuid, clientDomainGuid, workflowID, Stopwatch.StartNew())
		{
		}

		/// <summary>
		/// Lets callers inside the assembly supply their own stopwatch instead of a new running
		/// one.
		/// </summary>
		internal TrackedMetric(string bucket, Guid workspaceGuid, Guid clientDomainGuid, string workflowID, Stopwatch stopwatch)
		{
			Bucket = bucket;
			WorkspaceGuid = workspaceGuid;
			ClientDomainGuid = clientDomainGuid;
			WorkflowID = workflowID;
			// Every instance targets InfluxDB, and no constructor takes a target.
			MetricTarget = MetricTargets.InfluxDB;
			Stopwatch = stopwatch;
		}

		/// <summary>
		/// Stops the <see cref="System.Diagnostics.Stopwatch"/> and returns elapsed milliseconds
		/// </summary>
		/// <returns></returns>
		public double StopAndGetElapsedMs()
		{
			Stopwatch.Stop();
			// ElapsedMilliseconds is whole milliseconds, so 1.9 ms reports as 1.0. The double
			// carries no sub-millisecond precision.
			return Stopwatch.ElapsedMilliseconds;
		}
	}
}
