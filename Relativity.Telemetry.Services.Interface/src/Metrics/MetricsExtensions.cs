using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Relativity.Services.DataContracts.DTOs.MetricsCollection;
using Relativity.Telemetry.DataContracts.Shared;
using Relativity.Telemetry.Services.Interface;

namespace Relativity.Telemetry.Services.Metrics
{
	/// <summary>
	/// Extension helpers for timers kept in the static TrackedMetric registry or in disposable
	/// loggers.
	/// </summary>
	public static class MetricsExtensions
	{
		/// <summary>
		/// Starts the timing of an operation to be recorded in a bucket.
		/// </summary>
		/// <param name="metricsCollector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with, optional parameter</param>
		/// <returns>An id that can be used to stop the timer</returns>
		public static string StartTimer(this IMetricsManager metricsCollector, string bucket, Guid workspaceGuid,
			string workflowID)
		{
			// Client domain defaults to Guid.Empty.
			return StartTimer(metricsCollector,bucket,workspaceGuid,Guid.Empty,workflowID);
		}

		/// <summary>
		/// Starts the timing of an operation to be recorded in a bucket.
		/// </summary>
		/// <param name="metricsCollector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with, optional parameter</param>
		/// <returns>An id that can be used to stop the timer</returns>
		public static string StartTimer(this IMetricsManager metricsCollector, string bucket, Guid workspaceGuid,Guid clientDomainGuid,
			string workflowID)
		{
			var metricID = string.Empty;

			//error handling
			try
			{
				//get an ID
				metricID = metricsCollector.CreateMetricIdentifier(bucket, workflowID);

				//add a TrackedMetric to our tracked metrics collection.
				var tracker = new TrackedMetric(bucket, workspaceGuid, clientDomainGuid, workflowID);
				// The key is only bucket and workflow, so a second StartTimer with the same pair
				// replaces the first tracker. The earlier start is then lost, and one EndTimer
				// logs the later start's duration.
				TrackedMetric.TrackedMetrics.AddOrUpdate(metricID, tracker, (k, v) => tracker);
			}
			catch (Exception)
			{
				// A failed start returns an empty id instead of throwing. Passing it to EndTimer
				// or CancelTimer then does nothing.
				metricID = string.Empty;
			}


			return metricID;
		}

		/// <summary>
		/// Helper that creates the tracked metric id from the bucket name and workflow id
		/// </summary>
		/// <param name="metricsCollector"></param>
		/// <param name="bucket"></param>
		/// <param name="workflowID"></param>
		/// <returns></returns>
		public static string CreateMetricIdentifier(this IMetricsManager metricsCollector, string bucket,
			string workflowID)
		{
			// The id is bucket and workflow joined by a pipe, e.g. "Import" and "42" give
			// "Import|42". A null or empty workflow gives "Import|". The result is never empty, so
			// the empty id from a failed start never matches a tracker.
			return bucket + "|" + workflowID;
		}


		/// <summary>
		/// Ends the timing of an operation that was started with <see cref="MetricsExtensions.StartTimer(IMetricsManager, string, Guid, Guid, string)"/>.
		/// </summary>
		/// <param name="metricsCollector">IMetricsManager instance.</param>
		/// <param name="metricID">metric id that was assigned to the started timer.</param>
		public static void EndTimer(this IMetricsManager metricsCollector, string metricID)
		{
			TrackedMetric tracker;

			// TryRemove lets only one caller take a tracker, so concurrent or repeated EndTimer
			// calls log at most once. Unknown or cancelled ids log nothing.
			if (TrackedMetric.TrackedMetrics.TryRemove(metricID, out tracker))
			{
				//stop the stopwatch and record metric
				var elapsedMs = tracker.StopAndGetElapsedMs();

				// Blocks until the collector call completes, and its exceptions reach the caller.
				// The tracker is already removed, so a failed call is not retried.
				Task.Run(async () =>
						 await metricsCollector.LogTimerAsDoubleAsync(tracker.Bucket,
							 tracker.WorkspaceGuid, tracker.ClientDomainGuid, tracker.WorkflowID, elapsedMs))
						 .ConfigureAwait(false).GetAwaiter().GetResult();
			}
		}

		/// <summary>
		/// Cancels the timing of an operation that was started with <see cref="MetricsExtensions.StartTimer(IMetricsManager, string, Guid, Guid, string)"/>.
		/// No metric will be stored.
		/// </summary>
		/// <param name="metricsCollector">IMetricsManager instance.</param>
		/// <param name="metricID">metric id that was assigned to the started timer.</param>
		public static void CancelTimer(this IMetricsManager metricsCollector, string metricID)
		{
			TrackedMetric tracked;
			// Removing the tracker drops the measurement. An unknown id is ignored.
			TrackedMetric.TrackedMetrics.TryRemove(metricID, out tracked);
		}


		/// <summary>
		/// Creates a <see cref="DurationLogger"/>, which wraps a <see cref="Stopwatch"/>, and automatically disposes of itself. 
		/// Upon disposal the begins logs the duration to the collector.
		/// </summary>
		/// <param name="collector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <returns><see cref="DurationLogger"/> instance.</returns>
		public static DurationLogger LogDuration(this IMetricsManager collector, string bucket, Guid workspaceGuid)
		{
			// Client domain defaults to Guid.Empty and workflow to an empty string.
			return LogDuration(collector, bucket, workspaceGuid, Guid.Empty, string.Empty);
		}

		/// <summary>
		/// Creates a <see cref="DurationLogger"/>, which wraps a <see cref="Stopwatch"/>, and automatically disposes of itself. 
		/// Upon disposal the begins logs the duration to the collector.
		/// </summary>
		/// <param name="collector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with, optional parameter</param>
		/// <returns><see cref="DurationLogger"/> instance.</returns>
		public static DurationLogger LogDuration(this IMetricsManager collector, string bucket, Guid workspaceGuid,
			string workflowID)
		{
			return LogDuration(collector, bucket, workspaceGuid, Guid.Empty, workflowID);
		}

		/// <summary>
		/// Creates a <see cref="DurationLogger"/>, which wraps a <see cref="Stopwatch"/>, and automatically disposes of itself. 
		/// Upon disposal the begins logs the duration to the collector.
		/// </summary>
		/// <param name="collector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <returns><see cref="DurationLogger"/> instance.</returns>
		public static DurationLogger LogDuration(this IMetricsManager collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid)
		{
			return LogDuration(collector, bucket, workspaceGuid, clientDomainGuid, string.Empty);
		}

		/// <summary>
		/// Creates a <see cref="DurationLogger"/>, which wraps a <see cref="Stopwatch"/>, and automatically disposes of itself. 
		/// Upon disposal the begins logs the duration to the collector.
		/// </summary>
		/// <param name="collector">IMetricsManager instance.</param>
		/// <param name="bucket">A bucket of 200 or fewer unicode characters to record the metric to.</param>
		/// <param name="workspaceGuid">Workspace guid the metric should be associated with</param>
		/// <param name="clientDomainGuid">cient domain guide the metric should be associated with</param>
		/// <param name="workflowID">internal id of workflow the metric should be associated with, optional parameter</param>
		/// <returns><see cref="DurationLogger"/> instance.</returns>
		public static DurationLogger LogDuration(this IMetricsManager collector, string bucket, Guid workspaceGuid, Guid clientDomainGuid,
			string workflowID)
		{
			// The returned logger is already timing, and nothing is logged until it is disposed.
			return new DurationLogger(collector, bucket, workspaceGuid, clientDomainGuid, workflowID);
		}

		/// <summary>
		/// Creates a <see cref="TimedOperation"/>, which wraps a <see cref="Stopwatch"/>. 
		/// Upon disposal it logs the duration to the APM manager.
		/// </summary>
		/// <param name="apmManager">IAPMManager instance.</param>
		/// <param name="metric">Metric containing the name of the metric to log.</param>
		/// <returns><see cref="TimedOperation"/> instance.</returns>
		public static TimedOperation LogTimedOperation(this IAPMManager apmManager, APMMetric metric)
		{
			// Timing starts here; dispose the result to log.
			return new TimedOperation(apmManager, metric);
		}
	}
}
